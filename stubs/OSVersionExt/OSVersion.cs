// Stand-in for OSVersionExt: reads the running Windows version (major/minor/build from the OS,
// product type and display version from the registry) and names the operating system.
using System;
using Microsoft.Win32;

namespace OSVersionExtension
{
    public static class OSVersion
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private static Version Version => Environment.OSVersion.Version;

        public static int MajorVersion => Version.Major;

        public static int MinorVersion => Version.Minor;

        public static int BuildNumber => Version.Build;

        /// <summary>True on a Windows Server edition (registry InstallationType "Server" or "Server Core").</summary>
        public static bool IsServer
        {
            get
            {
                var installationType = ReadCurrentVersionValue("InstallationType");
                return installationType != null
                    && installationType.StartsWith("Server", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Properties that only Windows 10 and later carry (display version such as "22H2").</summary>
        public static MajorVersion10Properties MajorVersion10Properties()
        {
            // Older Windows 10 releases have only ReleaseId ("1909"); newer ones have DisplayVersion.
            var displayVersion = ReadCurrentVersionValue("DisplayVersion") ?? ReadCurrentVersionValue("ReleaseId") ?? string.Empty;
            var releaseId = ReadCurrentVersionValue("ReleaseId") ?? string.Empty;
            var ubr = ReadCurrentVersionValue("UBR") ?? string.Empty;
            return new MajorVersion10Properties(displayVersion, releaseId, ubr);
        }

        /// <summary>Names the running operating system from its version numbers and product type.</summary>
        public static OperatingSystem GetOperatingSystem()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return OperatingSystem.Unknown;
            }

            var server = IsServer;
            var major = MajorVersion;
            var minor = MinorVersion;
            var build = BuildNumber;

            switch (major)
            {
                case 5:
                    return minor == 0 ? OperatingSystem.Windows2000
                        : minor == 1 ? OperatingSystem.WindowsXP
                        : server ? OperatingSystem.WindowsServer2003 : OperatingSystem.WindowsXP;
                case 6:
                    switch (minor)
                    {
                        case 0: return server ? OperatingSystem.WindowsServer2008 : OperatingSystem.WindowsVista;
                        case 1: return server ? OperatingSystem.WindowsServer2008R2 : OperatingSystem.Windows7;
                        case 2: return server ? OperatingSystem.WindowsServer2012 : OperatingSystem.Windows8;
                        case 3: return server ? OperatingSystem.WindowsServer2012R2 : OperatingSystem.Windows81;
                    }
                    break;
                case 10:
                    if (server)
                    {
                        return build >= 26100 ? OperatingSystem.WindowsServer2025
                            : build >= 20348 ? OperatingSystem.WindowsServer2022
                            : build >= 17763 ? OperatingSystem.WindowsServer2019
                            : OperatingSystem.WindowsServer2016;
                    }
                    return build >= 22000 ? OperatingSystem.Windows11 : OperatingSystem.Windows10;
            }

            return OperatingSystem.Unknown;
        }

        private static string ReadCurrentVersionValue(string name)
        {
            if (!OperatingSystemIsWindows())
            {
                return null;
            }

            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey);
                return key?.GetValue(name)?.ToString();
            }
            catch (System.Security.SecurityException)
            {
                return null;
            }
        }

        private static bool OperatingSystemIsWindows() => System.OperatingSystem.IsWindows();
    }
}
