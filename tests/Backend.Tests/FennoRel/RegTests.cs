/*
 * Checks Reg.RegExist against a key created under the current user for each run and deleted
 * afterwards, and against keys that do not exist. The root name is matched ignoring case. The same
 * subkey under a different root is not found.
 */
using System;
using FennoRel;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class RegTests
    {
        [Theory]
        [InlineData("HKEY_CURRENT_USER", true)]
        [InlineData("hkey_current_user", true)]
        [InlineData("HKEY_USERS", false)]
        public void RegExist_FindsExistingKeyUnderKnownRoot(string root, bool expected)
        {
            string subKey = @"Software\FennoRelTests_" + Guid.NewGuid().ToString("N");
            Registry.CurrentUser.CreateSubKey(subKey).Close();
            try
            {
                Assert.Equal(expected, Reg.RegExist(root + @"\" + subKey));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(subKey);
            }
        }

        [Theory]
        [InlineData(@"HKEY_CURRENT_USER\Software\FennoRelTests\NoSuchKey")]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\FennoRelTests\NoSuchKey")]
        [InlineData("")]
        public void RegExist_ReturnsFalseForMissingKey(string key)
        {
            // An empty string also yields false rather than an exception.
            Assert.False(Reg.RegExist(key));
        }
    }
}
