/*
 * Resolves the program's install folder and data folder, taking an in-process override when one
 * was set and otherwise reading each from the registry key that RegistryPaths builds. Every
 * subfolder path is then derived from those two roots on each access. Binaries, drivers and
 * dependencies hang off the application root, while database, settings, logs, reports and license
 * folders hang off the data root. The imports and student folders sit inside the database folder.
 * EnsureInstallInfoExist fills in missing roots with the working directory and creates the whole
 * tree, so it needs to run before code that writes into these folders.
 */
using System.IO;
using TelnoRen.Common;

namespace TelnoRen.Installation
{
    public static class ApplicationPaths
    {
        /// <summary>
        /// Overrides held for the whole process; null means the getter falls back to the registry
        /// value.
        /// </summary>
        private static string _tempApplicationPath = null;
        private static string _tempDataPath = null;

        private const string LicenseFolderName = "license";
        private const string BinFilesFolderName = "bin";
        private const string DatabaseFolderName = "database";
        public const string ImportFolderName = "imports";
        private const string LogsFolderName = "logs";
        private const string ReportsFolderName = "reports";
        private const string SettingsFolderName = "settings";
        private const string StudentsFolderName = "golfers";
        private const string DependenciesFolderName = "dependencies";
        private const string DriversFolderName = "drivers";

        public static string ApplicationPath
        {
            get
            {
                if (_tempApplicationPath != null)
                {
                    return _tempApplicationPath;
                }

                // The as cast turns any non-string registry value into null, which
                // EnsureInstallInfoExist treats as a missing root.
                return RegHelper.GetValue(RegistryPaths.SoftwareSubKey, RegistryPaths.ApplicationPathStringName) as string;
            }
            // Assigning null clears the override, so the next read goes back to the registry.
            set { _tempApplicationPath = value; }
        }

        public static string DataPath
        {
            get
            {
                if (_tempDataPath != null)
                {
                    return _tempDataPath;
                }

                return RegHelper.GetValue(RegistryPaths.SoftwareSubKey, RegistryPaths.DataPathStringName) as string;
            }
            set { _tempDataPath = value; }
        }

        /// <summary>
        /// Nested two levels under the data root; for example, a data root of C:\work yields
        /// C:\work\database\imports.
        /// </summary>
        public static string ImportPath
        {
            get { return Path.Combine(DatabasePath, ImportFolderName); }
        }

        public static string DependenciesPath
        {
            get { return Path.Combine(ApplicationPath, DependenciesFolderName); }
        }

        public static string LogsPath
        {
            get { return Path.Combine(DataPath, LogsFolderName); }
        }

        public static string DriversPath
        {
            get { return Path.Combine(ApplicationPath, DriversFolderName); }
        }

        public static string DatabasePath
        {
            get
            {
                return Path.Combine(DataPath, DatabaseFolderName);
            }
        }

        public static string StudentsPath
        {
            get { return Path.Combine(DatabasePath, StudentsFolderName); }
        }

        public static string SettingsPath
        {
            get
            {
                return Path.Combine(DataPath, SettingsFolderName);
            }
        }

        public static string LicensePath { get { return Path.Combine(DataPath, LicenseFolderName); } }

        public static string BinfilesPath { get { return Path.Combine(ApplicationPath, BinFilesFolderName); } }

        public static string ReportsPath { get { return Path.Combine(DataPath, ReportsFolderName); } }

        public static void EnsureInstallInfoExist()
        {
            // If either root is missing, both are replaced by the working directory, so a registry
            // value present for the other is overridden too; for example, a working directory of
            // C:\work gives C:\work\logs and C:\work\bin.
            if (ApplicationPath == null || DataPath == null)
            {
                var currentDir = new DirectoryInfo(Directory.GetCurrentDirectory());
                ApplicationPath = currentDir.FullName;
                DataPath = currentDir.FullName;
            }

            // Roots are created before their subfolders, although DirectoryInfo.Create also
            // creates any missing parent folders.
            CreateDirectoryIfNotExists(ApplicationPath);
            CreateDirectoryIfNotExists(DataPath);
            CreateDirectoryIfNotExists(BinfilesPath);
            CreateDirectoryIfNotExists(DatabasePath);
            CreateDirectoryIfNotExists(SettingsPath);
            CreateDirectoryIfNotExists(StudentsPath);
            CreateDirectoryIfNotExists(LogsPath);
            CreateDirectoryIfNotExists(ReportsPath);
            CreateDirectoryIfNotExists(ImportPath);
            CreateDirectoryIfNotExists(DependenciesPath);
            CreateDirectoryIfNotExists(LicensePath);
        }

        /// <summary>
        /// Folders that already exist are left untouched, so calling EnsureInstallInfoExist again
        /// changes nothing already on disk.
        /// </summary>
        private static void CreateDirectoryIfNotExists(string path)
        {
            var directory = new DirectoryInfo(path);

            if (!directory.Exists)
            {
                directory.Create();
            }
        }
    }
}
