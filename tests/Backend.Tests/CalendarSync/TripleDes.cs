using System;
using System.Security.Cryptography;
using System.Text;

namespace Backend.Tests.CalendarSync
{
    /// <summary>
    /// Encrypts test values the way the stored passwords are encrypted: TripleDES in ECB mode with
    /// PKCS7 padding and the MD5 hash of the passphrase as key, then base64.
    /// </summary>
    public static class TripleDes
    {
        public static string Encrypt(string text, string passphrase)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            using (var tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
