/*
 * Supplies fixed product and manufacturer names and a dotted version string built once, on first
 * use of the class.
 */
namespace TelnoRen.Installation
{
    public static class ProductInformation
    {
        public static int VersionMajor = 2;
        public static int VersionMinor = 5;
        public static int VersionRevision = 9;

        public static string ProductName { get; private set; }
        public static string ManufacturerName { get; private set; }
        public static string Version { get; private set; }

        static ProductInformation()
        {
            ProductName = "TelnoRen";
            ManufacturerName = "MelraLin";
            // Computed once from the fields above, giving "2.5.9"; later changes to those public
            // fields do not update Version.
            Version = VersionMajor.ToString() + "." + VersionMinor + "." + VersionRevision;
        }
    }
}
