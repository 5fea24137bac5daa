using System;

namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// Facts about the running operating system.
    /// </summary>
    public static class OS
    {
        /// <summary>
        /// True on Windows Vista (6.0) or any later Windows.
        /// </summary>
        public static bool IsVistaOrLater
        {
            get { return OperatingSystem.IsWindows() && Environment.OSVersion.Version.Major >= 6; }
        }
    }
}
