/*
 * Reads one WMI property from the objects of a query result and returns the first non-null value
 * as trimmed text, or an empty string when no object yields one.
 */
using System;
using System.Management;

namespace TelnoRen.Utilities.Licensing
{
    public static class ManagementExtensions
    {
        public static string GetFirstIdentifier(this ManagementObjectCollection managementObjectCollection,
            string wmiProperty)
        {
            var result = string.Empty;
            foreach (var wmi in managementObjectCollection)
            {
                // Each object is disposed as its iteration ends, including on continue and break.
                using (wmi)
                {
                    if (string.IsNullOrEmpty(result))
                    {
                        try
                        {
                            // A null value, or a read that throws, skips to the next object.
                            if (wmi[wmiProperty]?.ToString() is not { } value)
                            {
                                continue;
                            }

                            result = value;
                            break;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }

            // For example ' X1 ' becomes 'X1'.
            return result.Trim();
        }
    }
}
