/*
 * Declares the directories and files the application works with, each exposed as a DirectoryInfo
 * or FileInfo. Callers get both the path and file-system queries such as existence checks from one
 * object. Alongside the paths, the contract includes one operation that makes install information
 * exist and reports problems through an optional callback.
 */
namespace TelnoRen.Installation.Info
{
    /// <summary>
    /// Because this inherits IDisposable, whoever creates an implementation owns it and should
    /// dispose it, for example with a using block.
    /// </summary>
    public interface IApplicationPaths : IDisposable
    {
        DirectoryInfo InstalledApplicationDir { get; }
        DirectoryInfo AutoImportDir { get; }
        DirectoryInfo BinDir { get; }
        DirectoryInfo DatabaseBackupDir { get; }
        /// <summary>
        /// Database data is split into a file and a separate directory below, so callers needing
        /// the folder should use DatabaseDir rather than deriving it from this file.
        /// </summary>
        FileInfo DatabaseFile { get; }

        DirectoryInfo DataDir { get; }
        DirectoryInfo DatabaseDir { get; }
        DirectoryInfo DependenciesDir { get; }
        FileInfo DirectoriesToDeleteIndexFile { get; }
        DirectoryInfo DirectshowGraphDebugDir { get; }
        DirectoryInfo DriversDir { get; }
        FileInfo FilesToDeleteIndexFile { get; }
        DirectoryInfo HardwareCalibrationDir { get; }
        DirectoryInfo ImagesDir { get; }
        DirectoryInfo ImportDir { get; }
        DirectoryInfo LessonCacheDir { get; }
        DirectoryInfo LessonsDir { get; }
        DirectoryInfo LicenseDir { get; }
        FileInfo LogFile { get; }
        FileInfo HwReportFile { get; }
        FileInfo RecentEmailsFile { get; }
        DirectoryInfo LogsDir { get; }
        DirectoryInfo MinidumpsDir { get; }
        DirectoryInfo ReportsDir { get; }
        DirectoryInfo SettingsDir { get; }

        DirectoryInfo StudentsDir { get; }
        DirectoryInfo TempDir { get; }
        DirectoryInfo TempLessonsDir { get; }
        DirectoryInfo TempDataSharingDir { get; }
        DirectoryInfo TempDiagnosticsDir { get; }

        DirectoryInfo ComponentsDir { get; }
        DirectoryInfo CacheDir { get; }
        DirectoryInfo AnalyticsDir { get; }
        DirectoryInfo DataDefinitionsDir { get; }
        DirectoryInfo MetricDefinitionsDir { get; }
        DirectoryInfo TlsCertificatesDir { get; }

        /// <summary>
        /// The callback is optional and defaults to null; when supplied, it receives each Exception
        /// the implementation chooses to report.
        /// </summary>
        void EnsureInstallInfoExist(Action<Exception>? onError = null);
    }
}
