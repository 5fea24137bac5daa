namespace TelnoRen.Installation.Info
{
    /// <summary>
    /// Folder layout of one installation, derived from three roots: the data folder (user data,
    /// settings, logs), the database folder and the install folder (program files). A path object
    /// made by FromTempDir owns its temporary data folder and deletes it on Dispose; the others own
    /// nothing on disk.
    /// </summary>
    public sealed class ApplicationPaths : IApplicationPaths
    {
        /// <summary>
        /// Name of the database file when the registry names none: it lies directly in the data
        /// folder.
        /// </summary>
        public const string DatabaseFileName = "TelnoRenDB.s3db";

        private const string DatabaseFolderName = "database";

        private readonly DirectoryInfo _ownedTempRoot;
        private bool _disposed;

        /// <param name="databaseDir">Folder of the built-in database (and of its backups and imports).</param>
        /// <param name="dataDir">Folder of the user data, settings and logs.</param>
        /// <param name="installDir">Folder the program is installed in.</param>
        /// <param name="databaseFile">Database file; null gives &lt;dataDir&gt;\TelnoRenDB.s3db.</param>
        /// <param name="tempDir">Folder for short-lived files; null gives &lt;dataDir&gt;\temp.</param>
        public ApplicationPaths(string databaseDir, string dataDir, string installDir, string? databaseFile = null, string? tempDir = null)
            : this(databaseDir, dataDir, installDir, databaseFile, tempDir, null)
        {
        }

        private ApplicationPaths(string databaseDir, string dataDir, string installDir, string? databaseFile, string? tempDir, DirectoryInfo? ownedTempRoot)
        {
            if (string.IsNullOrWhiteSpace(databaseDir)) throw new ArgumentException("The database folder must be given.", nameof(databaseDir));
            if (string.IsNullOrWhiteSpace(dataDir)) throw new ArgumentException("The data folder must be given.", nameof(dataDir));
            if (string.IsNullOrWhiteSpace(installDir)) throw new ArgumentException("The install folder must be given.", nameof(installDir));

            _ownedTempRoot = ownedTempRoot;

            DataDir = new DirectoryInfo(dataDir);
            DatabaseDir = new DirectoryInfo(databaseDir);
            InstalledApplicationDir = new DirectoryInfo(installDir);
            DatabaseFile = new FileInfo(string.IsNullOrWhiteSpace(databaseFile) ? Path.Combine(DataDir.FullName, DatabaseFileName) : databaseFile);
            TempDir = new DirectoryInfo(string.IsNullOrWhiteSpace(tempDir) ? Path.Combine(DataDir.FullName, "temp") : tempDir);

            // Program files
            BinDir = Sub(InstalledApplicationDir, "bin");
            DependenciesDir = Sub(InstalledApplicationDir, "dependencies");
            DriversDir = Sub(InstalledApplicationDir, "drivers");
            ComponentsDir = Sub(InstalledApplicationDir, "components");

            // Database and what belongs to it
            DatabaseBackupDir = Sub(DatabaseDir, "backup");
            ImportDir = Sub(DatabaseDir, "imports");
            StudentsDir = Sub(DatabaseDir, "golfers");

            // User data
            AutoImportDir = Sub(DataDir, "autoimport");
            CacheDir = Sub(DataDir, "cache");
            AnalyticsDir = Sub(DataDir, "analytics");
            DataDefinitionsDir = Sub(DataDir, "datadefinitions");
            MetricDefinitionsDir = Sub(DataDir, "metricdefinitions");
            HardwareCalibrationDir = Sub(DataDir, "calibration");
            ImagesDir = Sub(DataDir, "images");
            LessonsDir = Sub(DataDir, "lessons");
            LessonCacheDir = Sub(CacheDir, "lessons");
            LicenseDir = Sub(DataDir, "license");
            LogsDir = Sub(DataDir, "logs");
            MinidumpsDir = Sub(LogsDir, "minidumps");
            DirectshowGraphDebugDir = Sub(LogsDir, "graphs");
            ReportsDir = Sub(DataDir, "reports");
            SettingsDir = Sub(DataDir, "settings");
            TlsCertificatesDir = Sub(SettingsDir, "certificates");

            // Short-lived files
            TempLessonsDir = Sub(TempDir, "lessons");
            TempDataSharingDir = Sub(TempDir, "datasharing");
            TempDiagnosticsDir = Sub(TempDir, "diagnostics");

            LogFile = new FileInfo(Path.Combine(LogsDir.FullName, "log.txt"));
            HwReportFile = new FileInfo(Path.Combine(LogsDir.FullName, "hwreport.txt"));
            RecentEmailsFile = new FileInfo(Path.Combine(SettingsDir.FullName, "RecentEmails.xml"));
            // The pending-deletion lists live beside the settings, away from the folders they name.
            DirectoriesToDeleteIndexFile = new FileInfo(Path.Combine(SettingsDir.FullName, "DirectoriesPendingDeletion.txt"));
            FilesToDeleteIndexFile = new FileInfo(Path.Combine(SettingsDir.FullName, "FilesPendingDeletion.txt"));
        }

        /// <summary>
        /// Paths of the installation that the registry (or a stand-in for it, such as a hive
        /// folder) describes. The data folder must be set there; the database folder, database
        /// file and temp folder follow their redirect values when set and the data folder
        /// otherwise; the install folder is the application folder, else the install path, else
        /// the folder this program runs from.
        /// </summary>
        /// <exception cref="MotionCatalyst.Installation.Windows.AppRegistryKeyNotFoundException">The values are missing.</exception>
        public static ApplicationPaths FromRegistry(IAppRegistryService registryService)
        {
            if (registryService == null) throw new ArgumentNullException(nameof(registryService));

            var dataDir = registryService.DataDir.GetValue();
            if (string.IsNullOrWhiteSpace(dataDir))
            {
                throw new MotionCatalyst.Installation.Windows.AppRegistryKeyNotFoundException("The data folder is not set in the application registry.");
            }

            var databaseDir = registryService.DatabaseDirRedirect.TryGetValue();
            if (string.IsNullOrWhiteSpace(databaseDir))
            {
                databaseDir = Path.Combine(dataDir, DatabaseFolderName);
            }

            var installDir = registryService.ApplicationDir.TryGetValue();
            if (string.IsNullOrWhiteSpace(installDir))
            {
                installDir = registryService.InstallDir.TryGetValue();
            }
            if (string.IsNullOrWhiteSpace(installDir))
            {
                installDir = AppContext.BaseDirectory;
            }

            return new ApplicationPaths(databaseDir, dataDir, installDir,
                                        registryService.DatabaseFile.TryGetValue(),
                                        registryService.TempDirRedirect.TryGetValue());
        }

        /// <summary>
        /// Paths of the installation named by the Windows registry.
        /// </summary>
        public static ApplicationPaths FromRegistry()
            => FromRegistry(new MotionCatalyst.Installation.Windows.AppRegistryService());

        /// <summary>
        /// Paths rooted in a new folder under the system temp folder, for tools, tests and design
        /// time. The folder is deleted when the returned object is disposed.
        /// </summary>
        /// <param name="name">Start of the folder name; null gives "TelnoRen".</param>
        /// <param name="createDirectories">Also create every folder of the layout.</param>
        public static ApplicationPaths FromTempDir(string? name = null, bool createDirectories = false)
        {
            var root = new DirectoryInfo(Path.Combine(Path.GetTempPath(),
                                                      $"{(string.IsNullOrWhiteSpace(name) ? "TelnoRen" : name)}-{Guid.NewGuid():N}"));
            root.Create();

            var dataDir = Path.Combine(root.FullName, "data");
            var paths = new ApplicationPaths(Path.Combine(dataDir, DatabaseFolderName), dataDir,
                                             Path.Combine(root.FullName, "app"), null, null, root);
            if (createDirectories)
            {
                paths.EnsureInstallInfoExist();
            }

            return paths;
        }

        public DirectoryInfo InstalledApplicationDir { get; }
        public DirectoryInfo AutoImportDir { get; }
        public DirectoryInfo BinDir { get; }
        public DirectoryInfo DatabaseBackupDir { get; }
        public FileInfo DatabaseFile { get; }
        public DirectoryInfo DataDir { get; }
        public DirectoryInfo DatabaseDir { get; }
        public DirectoryInfo DependenciesDir { get; }
        public FileInfo DirectoriesToDeleteIndexFile { get; }
        public DirectoryInfo DirectshowGraphDebugDir { get; }
        public DirectoryInfo DriversDir { get; }
        public FileInfo FilesToDeleteIndexFile { get; }
        public DirectoryInfo HardwareCalibrationDir { get; }
        public DirectoryInfo ImagesDir { get; }
        public DirectoryInfo ImportDir { get; }
        public DirectoryInfo LessonCacheDir { get; }
        public DirectoryInfo LessonsDir { get; }
        public DirectoryInfo LicenseDir { get; }
        public FileInfo LogFile { get; }
        public FileInfo HwReportFile { get; }
        public FileInfo RecentEmailsFile { get; }
        public DirectoryInfo LogsDir { get; }
        public DirectoryInfo MinidumpsDir { get; }
        public DirectoryInfo ReportsDir { get; }
        public DirectoryInfo SettingsDir { get; }
        public DirectoryInfo StudentsDir { get; }
        public DirectoryInfo TempDir { get; }
        public DirectoryInfo TempLessonsDir { get; }
        public DirectoryInfo TempDataSharingDir { get; }
        public DirectoryInfo TempDiagnosticsDir { get; }
        public DirectoryInfo ComponentsDir { get; }
        public DirectoryInfo CacheDir { get; }
        public DirectoryInfo AnalyticsDir { get; }
        public DirectoryInfo DataDefinitionsDir { get; }
        public DirectoryInfo MetricDefinitionsDir { get; }
        public DirectoryInfo TlsCertificatesDir { get; }

        /// <summary>
        /// Creates the folders of the data, database and temp roots. The install folders belong to
        /// the installer and are left alone. Without onError the first failure is thrown; with it,
        /// every failure is handed over and the remaining folders are still tried.
        /// </summary>
        public void EnsureInstallInfoExist(Action<Exception>? onError = null)
        {
            var directories = new[]
            {
                DataDir, DatabaseDir, DatabaseBackupDir, ImportDir, StudentsDir, AutoImportDir, CacheDir,
                AnalyticsDir, DataDefinitionsDir, MetricDefinitionsDir, HardwareCalibrationDir, ImagesDir,
                LessonsDir, LessonCacheDir, LicenseDir, LogsDir, MinidumpsDir, DirectshowGraphDebugDir,
                ReportsDir, SettingsDir, TlsCertificatesDir, TempDir, TempLessonsDir, TempDataSharingDir,
                TempDiagnosticsDir,
            };

            foreach (var directory in directories)
            {
                try
                {
                    directory.Create();
                }
                catch (Exception ex) when (onError != null)
                {
                    onError(ex);
                }
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            if (_ownedTempRoot != null && Directory.Exists(_ownedTempRoot.FullName))
            {
                _ownedTempRoot.Delete(true);
            }
        }

        private static DirectoryInfo Sub(DirectoryInfo parent, string name) => new DirectoryInfo(Path.Combine(parent.FullName, name));
    }
}
