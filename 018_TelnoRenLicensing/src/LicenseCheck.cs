/*
 * Checks the running version against the product's release history, comparing only major and minor
 * numbers.
 */
using System;
using System.Linq;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core;

namespace TelnoRen.Licensing
{
    public static class LicenseCheck
    {
        /// <summary>
        /// Build and revision are ignored, so 2.3.7 matches a history entry for 2.3.0.
        /// </summary>
        public static bool IsCurrentVersionInReleaseHistory(Version currentVersion)
        {
            return ProductInformation.ReleaseDateHistory.Any(version =>
                version.Value.Major == currentVersion.Major 
                && version.Value.Minor == currentVersion.Minor);
        }

        /// <summary>
        /// The first matching history entry decides, and if none matches, FirstOrDefault yields
        /// false.
        /// </summary>
        public static bool IsUpdatePlanValidForCurrentVersion(Version currentVersion, MotionCatalystLicense license)
        {
            return ProductInformation.ReleaseDateHistory
                .Where(version => version.Value.Major == currentVersion.Major && version.Value.Minor == currentVersion.Minor)
                .Select(version => license.UpdateExpires >= version.Key)
                .FirstOrDefault();
        }
    }
}
