/*
 * Names the registry key, and the value names under it, from which the install and data folder
 * paths are read.
 */
using System.Security;

namespace TelnoRen.Installation
{
    public static class RegistryPaths
    {
        public const string ApplicationPathStringName = "ApplicationPath";
        public const string DataPathStringName = "DataPath";

        public static string SoftwareSubKey
        {
            get
            {
                // Rebuilt on each read from ProductInformation's names, giving
                // SOFTWARE\<manufacturer>\<product>.
                return @"SOFTWARE\" + ProductInformation.ManufacturerName + @"\" + ProductInformation.ProductName;
            }
        }

        public static string DALRETIXFolder = "dalretix_folder";
        public static string DeveloperMode = "developermode";
    }
}
