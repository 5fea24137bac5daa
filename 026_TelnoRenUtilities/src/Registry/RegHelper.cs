/*
 * Reads and checks registry values under HKEY_LOCAL_MACHINE, plus one HKEY_CURRENT_USER read, by
 * opening a subkey and passing it to the RegistryKey overloads, which return false or null instead
 * of throwing when the key or value is absent.
 */
using System;
using Microsoft.Win32;

namespace TelnoRen.Utilities.Registry
{
    public static class RegHelper
    {
        public static class LocalMachine
        {
            public static bool HasValue(string subkey, string valueName, string value)
            {
                // OpenSubKey opens the key read-only and yields null for a missing subkey; using
                // tolerates null, and the overload below turns it into false.
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey))
                {
                    return HasValue(registryKey, valueName, value);
                }
            }

            public static bool HasValue(RegistryKey registryKey, string valueName, string value)
            {
                if (registryKey == null)
                    return false;

                if (registryKey.GetValue(valueName) == null)
                    return false;

                // The comparison uses object.Equals, so a DWORD read back as an int never matches
                // a string such as "1".
                return (registryKey.GetValue(valueName).Equals(value));
            }

            public static object GetValue(string subkey, string valueName)
            {
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey))
                {
                    return GetValue(registryKey, valueName);
                }
            }

            public static object CurrentUserGetValue(string subKey, string valueName)
            {
                using (var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey))
                {
                    return GetValue(registryKey, valueName);
                }
            }

            public static object GetValue(RegistryKey registryKey, string valueName)
            {
                return (registryKey != null && registryKey.GetValue(valueName) != null) ? registryKey.GetValue(valueName) : null;
            }

            /// <summary>
            /// A null key or null value is skipped silently; the key must have been opened
            /// writable, and a string argument is stored as a REG_SZ value.
            /// </summary>
            public static void SetValue(RegistryKey registryKey, string valueName, string value)
            {
                if (registryKey == null || value == null)
                    return;

                registryKey.SetValue(valueName, value);
            }
        }
    }
}
