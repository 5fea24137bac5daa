/*
 * Holds fixed product metadata in static members: a table of past releases keyed by date, this
 * build's version numbers and commit identifiers, and display strings derived from them. The
 * version constants feed Version, which in turn feeds the short, long and formatted strings. All
 * of these are computed once, when the type is first initialized.
 */
namespace TelnoRen.Installation.Info
{
    /// <summary>
    /// Central source for product metadata per build (constants below are updated by build tooling).
    /// Historical release dates are kept for reference.
    /// </summary>
    public static class ProductInformation
    {
        #region PREVIOUS RELEASE DATE HISTORY
        /// <summary>
        /// The collection initializer calls Add for each entry, so a repeated date key would make
        /// the type initializer throw a TypeInitializationException. Lookups work only on an exact
        /// date, and a Dictionary does not promise to enumerate in the listed order.
        /// </summary>
        public static readonly Dictionary<DateTime, Version> ReleaseDateHistory = new()
        {
            { new DateTime(2025, 12, 8), new Version(26, 1) },
            { new DateTime(2025, 11, 18), new Version(25, 4) },
            { new DateTime(2025, 5, 19), new Version(25, 3) },
            { new DateTime(2025, 1, 17), new Version(25, 2) },
            { new DateTime(2024, 10, 29), new Version(25, 1) },
            { new DateTime(2024, 4, 21), new Version(24, 2) },
            { new DateTime(2024, 4, 8), new Version(24, 1) },
            { new DateTime(2023, 10, 4), new Version(10, 4) },
            { new DateTime(2023, 5, 3), new Version(10, 3) },
            { new DateTime(2023, 1, 3), new Version(10, 2) },
            { new DateTime(2022, 12, 2), new Version(10, 1) },
            { new DateTime(2022, 2, 17), new Version(10, 0) },
            { new DateTime(2021, 9, 2), new Version(9, 8) },
            { new DateTime(2021, 4, 14), new Version(9, 7) },
            { new DateTime(2020, 11, 11), new Version(9, 6) },
            { new DateTime(2020, 7, 8), new Version(9, 5) },
            { new DateTime(2020, 3, 15), new Version(9, 4) },
            { new DateTime(2020, 1, 10), new Version(9, 3) },
            { new DateTime(2019, 12, 9), new Version(9, 2) },
            { new DateTime(2019, 3, 28), new Version(9, 1) },
            { new DateTime(2019, 2, 14), new Version(9, 0) },
            { new DateTime(2017, 11, 14), new Version(8, 0) },
            { new DateTime(2017, 9, 14), new Version(7, 3) },
            { new DateTime(2017, 1, 18), new Version(7, 1) },
            { new DateTime(2016, 3, 18), new Version(7, 0) },
            { new DateTime(2015, 8, 19), new Version(6, 2) },
            { new DateTime(2015, 3, 19), new Version(6, 1) },
            { new DateTime(2014, 12, 19), new Version(6, 0) },
            { new DateTime(2014, 10, 17), new Version(5, 3) },
            { new DateTime(2014, 9, 5), new Version(5, 2) },
            { new DateTime(2014, 6, 27), new Version(5, 1) },
            { new DateTime(2013, 12, 16), new Version(5, 0) },
            { new DateTime(2012, 12, 5), new Version(4, 6) },
            { new DateTime(2012, 10, 15), new Version(4, 5) },
            { new DateTime(2012, 8, 13), new Version(4, 2) },
            { new DateTime(2012, 6, 1), new Version(4, 1) },
            { new DateTime(2012, 1, 26), new Version(4, 0) },
            { new DateTime(2012, 2, 1), new Version(3, 3) },
            { new DateTime(2011, 4, 13), new Version(3, 1) },
            { new DateTime(2011, 1, 20), new Version(3, 0) },
            { new DateTime(2010, 4, 30), new Version(2, 6) },
            { new DateTime(2010, 6, 7), new Version(2, 5) },
        };
        #endregion

        #region Version information. GIT COMMIT HASH MODIFIED AUTOMATICALLY DURING BUILD. DO NOT CHANGE. 
        /// <summary>
        /// These are const, so assemblies compiled against them embed the values and see a change
        /// only after they are rebuilt.
        /// </summary>
        public const int VersionMajor = 26, VersionMinor = 1, VersionBuild = 27, VersionRevision = 57150;

        /// <summary>
        /// GIT COMMIT HASH MODIFIED AUTOMATICALLY DURING BUILD. DO NOT CHANGE. 
        /// </summary>
        public static readonly string CommitHash = "db0c66c";
        public static readonly string CommitBranch = "26.1.27";
        #endregion

        public static string OldInstallProductName => "TelnoRen";
        public static string OldInstallManufacturerName => "MelraLin";

        /// <summary>
        /// This has a public setter, so any code can change the product name or its numeric value
        /// at run time. None of the version strings below read it, so they are unaffected.
        /// </summary>
        public static string ProductName { get; set; } = "Motion Catalyst";
        public static int ProductEnumValue { get; set; } = 1;
        public static string ManufacturerName { get; } = "MelraLin";
        /// <summary>
        /// Static initializers run in textual order, so Version must stay above the strings built
        /// from it. Moved below them, those strings would call ToString on a null Version and fail
        /// during type initialization.
        /// </summary>
        public static Version Version { get; } = new Version(VersionMajor, VersionMinor, VersionBuild, VersionRevision);
        /// <summary>
        /// ToString(3) keeps major, minor and build, giving "26.1.27" from the current constants.
        /// The LongVersion below uses ToString(4), which adds the revision: "26.1.27.57150".
        /// </summary>
        public static string ShortVersion { get; } = Version.ToString(3); // "short version"

        public static string LongVersion { get; } = Version.ToString(4); // "long version"
        /// <summary>
        /// Worked example: ToString(2) gives "26.1", so this reads "26.1 build 27 rev 57150".
        /// </summary>
        public static string FormattedVersion { get; } = $"{Version.ToString(2)} build {VersionBuild} rev {VersionRevision}";
        /// <summary>
        /// The commit hash is appended in parentheses only when it is non-empty and not the literal
        /// "unknown"; otherwise the result equals FormattedVersion. This relies on CommitHash and
        /// FormattedVersion being initialized earlier in the file.
        /// </summary>
        public static string FormattedVersionWithCommit { get; } = string.IsNullOrEmpty(CommitHash) || CommitHash == "unknown"
            ? FormattedVersion
            : $"{FormattedVersion} ({CommitHash})";

        /// <summary>
        /// The getter is hard-wired to return false, so any code branching on this flag always sees
        /// a non-development build.
        /// </summary>
        public static bool IsDevelopmentVersion
        {
            get
            {
                return false;
            }
        }
    }

}
