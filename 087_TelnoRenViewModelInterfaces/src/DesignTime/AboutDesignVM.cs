using System;
using System.Windows;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    /// <summary>
    /// Design-time version of the AboutUserControlVM.
    /// </summary>
    /// <remarks>
    /// Used in the Design-Time instantiation and all member values are set to a valid preset values.
    /// </remarks>
    public class AboutDesignVM : IAboutVM
    {
        public const int VersionMajor = 3;
        public const int VersionMinor = 3;
        public const int VersionBuild = 0;
        public const int VersionRevision = 0;
        public const int DATABASE_VERSION = 27;

        public string ProductVersion
        {
            get
            {
                // Builds the version from the constants above, which gives 3.3.0.0.
                var productVersion = new Version(VersionMajor, VersionMinor, VersionBuild, VersionRevision);
                // These ToString results are discarded and have no effect.
                productVersion.ToString(3);
                productVersion.ToString(4);

                string ver3;
                string ver4;
                // Gives "3.3 build 0 rev 0".
                ver4 = String.Format("{0} build {1} rev {2}", productVersion.ToString(2), VersionBuild, VersionRevision);
                ver3 = ver4;
                return ver3;
            }
        }

        public string DatabaseVersion
        {
            // Shows the database version constant as plain text, "27".
            get { return DATABASE_VERSION.ToString(); }
        }

        public event Action RequestExitAboutScreen;

        public void ExitAboutScreen()
        {
            
        }

    }
}
