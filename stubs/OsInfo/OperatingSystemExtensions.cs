// Stand-in for OsInfo: compares the running operating system's version with a Windows release.
using System;

namespace OsInfo.Extensions
{
    public static class OperatingSystemExtensions
    {
        /// <summary>
        /// True when <paramref name="os"/> is Windows older than <paramref name="version"/>. Another
        /// operating system is no Windows release, so it is never "less than" one.
        /// </summary>
        public static bool IsLessThan(this OperatingSystem os, OsVersion version)
        {
            ArgumentNullException.ThrowIfNull(os);
            if (os.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            return os.Version < ToVersion(version);
        }

        // Windows' own version numbers of each release (10 and 11 both report 10.0).
        private static Version ToVersion(OsVersion version) => version switch
        {
            OsVersion.WindowsXP => new Version(5, 1),
            OsVersion.WindowsVista => new Version(6, 0),
            OsVersion.Windows7 => new Version(6, 1),
            OsVersion.Windows8 => new Version(6, 2),
            OsVersion.Windows81 => new Version(6, 3),
            OsVersion.Windows10 => new Version(10, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(version), version, null),
        };
    }
}
