/*
 * Reads and writes registry values. The string-path overloads open a subkey read-only under
 * LocalMachine or CurrentUser, then pass that key, or null when it is absent, to the RegistryKey
 * overloads, which check for null. A missing key or value gives false or null instead of an
 * exception.
 */
using System;
using Microsoft.Win32;

namespace TelnoRen.Common
{
    public class RegHelper
    {
        public static bool HasValue(string subkey, string valueName, string value)
        {
            RegistryKey pKey = Registry.LocalMachine.OpenSubKey(subkey);

            return HasValue(pKey, valueName, value);

        }
        public static bool HasValue(RegistryKey registryKey, string valueName, string value)
        {

            if (registryKey == null)
                return false;

            // This first read only screens out an absent value, so that Equals below is never
            // called on null.
            if (registryKey.GetValue(valueName) == null)
                return false;

            // Equals compares the stored object with the string, so a DWORD holding 1 does not
            // match "1".
            return registryKey.GetValue(valueName).Equals(value);
        }

        public static object GetValue(string subkey, string valueName)
        {
            RegistryKey pKey = Registry.LocalMachine.OpenSubKey(subkey);

            return GetValue(pKey, valueName);
        }

        public static object CurrentUserGetValue(string subKey, string valueName)
        {
            RegistryKey pKey = Registry.CurrentUser.OpenSubKey(subKey);
            return GetValue(pKey, valueName);
        }

        public static object GetValue(RegistryKey registryKey, string valueName)
        {
            if (registryKey != null)
            {
                if (registryKey.GetValue(valueName)!= null)
                {
                    return registryKey.GetValue(valueName);
                }
            }

            return null;
        }
        public static void SetValue(RegistryKey registryKey, string valueName, string value)
        {
            // A null key or a null value skips the write without any error.
            if (registryKey != null && value != null)
            {
                    registryKey.SetValue(valueName, value);
            }
        }
    }
}
