/*
 * Checks whether a registry key path exists by opening it read-only under one of three hives and
 * closing it again.
 */
using System;
using Microsoft.Win32;

namespace FennoRel
{
    public static class Reg
    {
        public static bool RegExist(string key)
        {
            string regRoot = null;
            try
            {
                // The first backslash-separated segment selects the hive, matched
                // case-insensitively: for HKEY_LOCAL_MACHINE\Software\X the subkey Software\X is
                // opened under LocalMachine. Any other hive name, or a null key, gives false.
                regRoot = key.Split('\\')[0];
            }
            catch
            {
                return false;
            }
            RegistryKey regKey = null;

            if (regRoot.ToLower() == "HKEY_CURRENT_USER".ToLower())
            {
                regKey = Registry.CurrentUser.OpenSubKey(key.Replace(regRoot + "\\", string.Empty));
            }
            if (regRoot.ToLower() == "HKEY_LOCAL_MACHINE".ToLower())
            {
                regKey = Registry.LocalMachine.OpenSubKey(key.Replace(regRoot + "\\", string.Empty));
            }
            if (regRoot.ToLower() == "HKEY_CLASSES_ROOT".ToLower())
            {
                regKey = Registry.ClassesRoot.OpenSubKey(key.Replace(regRoot + "\\", string.Empty));
            }

            if (regKey == null)
                return false;
            
            regKey.Close();
            return true;
            
        }
    }
}
