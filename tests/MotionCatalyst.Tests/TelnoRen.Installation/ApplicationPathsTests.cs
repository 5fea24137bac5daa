/*
 * Tests how ApplicationPaths derives its folders from an IAppRegistryService, using the in-memory
 * HiveValues in place of the registry, and how it creates folders and removes a temporary install.
 * Each test instance gets its own temp hive folder, deleted with all its contents in Dispose, and
 * InHive builds every path under it. A value left null in HiveValues stands for an unset key.
 */
using MotionCatalyst.Installation.Windows;
using TelnoRen.Installation.Info;
using Xunit;

namespace MotionCatalyst.Tests.Installation
{
    /// <summary>
    /// Application paths derived from the values a hive folder (or the registry) holds.
    /// </summary>
    public sealed class ApplicationPathsTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder when each test instance is
        /// constructed.
        /// </summary>
        private readonly DirectoryInfo _hive = Directory.CreateTempSubdirectory("mc-hive-");

        public void Dispose() => _hive.Delete(true);

        /// <summary>The values of a hive folder, kept in memory.</summary>
        private sealed class HiveValues : IAppRegistryService
        {
            /// <summary>
            /// GetValue and TryGetValue return the stored text even when it is null. Set and Delete
            /// only change Text, and the Try forms always report success.
            /// </summary>
            private sealed class Value : IAppRegistryValue
            {
                public string? Text;
                public string GetValue() => Text!;
                public string TryGetValue() => Text!;
                public void SetValue(string value, bool useRegFileToElevatePermissions = false) => Text = value;
                public bool TrySetValue(string value, bool useRegFileToElevatePermissions = false) { Text = value; return true; }
                public void DeleteValue() => Text = null;
                public bool TryDeleteValue() { Text = null; return true; }
            }

            /// <summary>
            /// These six fields back the properties the tests configure. The other properties
            /// return a fresh empty Value on each read, so anything written to them is lost.
            /// </summary>
            private readonly Value _app = new(), _dbRedirect = new(), _dbFile = new(), _data = new(), _path = new(), _temp = new();

            public HiveValues(string? app = null, string? data = null, string? dbFile = null, string? dbDir = null, string? path = null, string? temp = null)
            {
                _app.Text = app; _data.Text = data; _dbFile.Text = dbFile; _dbRedirect.Text = dbDir; _path.Text = path; _temp.Text = temp;
            }

            public IReadOnlyAppRegistryValue ApplicationDir => _app;
            public IAppRegistryValue DatabaseDirRedirect => _dbRedirect;
            public IReadOnlyAppRegistryValue DatabaseFile => _dbFile;
            public IAppRegistryValue DataDir => _data;
            public IAppRegistryValue Install => new Value();
            public IReadOnlyAppRegistryValue InstallDir => _path;
            public IAppRegistryValue LastVerifiedTime => new Value();
            public IReadOnlyAppRegistryValue ManufacturerName => new Value();
            public IReadOnlyAppRegistryValue SourceDir => new Value();
            public IReadOnlyAppRegistryValue TempDirRedirect => _temp;
            public IReadOnlyAppRegistryValue Version => new Value();
        }

        /// <summary>
        /// Joins the hive's full path with the given parts through Path.Combine.
        /// </summary>
        private string InHive(params string[] parts) => Path.Combine(new[] { _hive.FullName }.Concat(parts).ToArray());

        [Fact]
        public void Folders_are_derived_from_the_data_and_application_folders_of_the_hive()
        {
            var values = new HiveValues(app: InHive("Application"), data: InHive("ProgramData"),
                                        dbFile: InHive("ProgramData", "TelnoRenDB.s3db"), path: _hive.FullName);

            using var paths = ApplicationPaths.FromRegistry(values);

            Assert.Equal(InHive("ProgramData"), paths.DataDir.FullName);
            Assert.Equal(InHive("ProgramData", "TelnoRenDB.s3db"), paths.DatabaseFile.FullName);
            // With no redirect set, the database, logs, settings and temp folders are fixed
            // subfolders of DataDir.
            Assert.Equal(InHive("ProgramData", "database"), paths.DatabaseDir.FullName);
            Assert.Equal(InHive("ProgramData", "logs"), paths.LogsDir.FullName);
            Assert.Equal(InHive("ProgramData", "settings"), paths.SettingsDir.FullName);
            Assert.Equal(InHive("ProgramData", "temp"), paths.TempDir.FullName);
            Assert.Equal(InHive("Application"), paths.InstalledApplicationDir.FullName);
            // BinDir hangs off the application folder, not off the data folder.
            Assert.Equal(InHive("Application", "bin"), paths.BinDir.FullName);
        }

        [Fact]
        public void Redirects_replace_the_database_and_temp_folders_and_an_unset_database_file_lies_in_the_data_folder()
        {
            var values = new HiveValues(data: InHive("data"), dbDir: InHive("db"), temp: InHive("tmp"), path: InHive("install"));

            using var paths = ApplicationPaths.FromRegistry(values);

            Assert.Equal(InHive("db"), paths.DatabaseDir.FullName);
            // DatabaseBackupDir follows the redirected database folder rather than DataDir.
            Assert.Equal(InHive("db", "backup"), paths.DatabaseBackupDir.FullName);
            Assert.Equal(InHive("tmp"), paths.TempDir.FullName);
            // With DatabaseFile unset, the database file name is placed inside DataDir.
            Assert.Equal(InHive("data", "TelnoRenDB.s3db"), paths.DatabaseFile.FullName);
            // With ApplicationDir unset, the installed application folder falls back to the
            // InstallDir value.
            Assert.Equal(InHive("install"), paths.InstalledApplicationDir.FullName);
        }

        [Fact]
        public void A_hive_without_a_data_folder_is_reported_as_a_missing_registry_value()
        {
            // A set application folder is not enough: a missing DataDir throws.
            Assert.Throws<AppRegistryKeyNotFoundException>(() => ApplicationPaths.FromRegistry(new HiveValues(app: InHive("Application"))));
        }

        [Fact]
        public void Ensuring_the_install_info_creates_the_data_folders_and_a_temp_install_is_removed_on_dispose()
        {
            DirectoryInfo data;
            // FromTempDir with createDirectories makes the data folders (logs, settings, import)
            // but not the bin folder.
            using (var paths = ApplicationPaths.FromTempDir("mc-test", createDirectories: true))
            {
                data = paths.DataDir;
                Assert.True(paths.LogsDir.Exists);
                Assert.True(paths.SettingsDir.Exists);
                Assert.True(paths.ImportDir.Exists);
                Assert.False(paths.BinDir.Exists);
            }

            // Disposal deletes the temporary data folder, so its path is kept outside the using
            // block to check afterwards.
            Assert.False(Directory.Exists(data.FullName));
        }

        [Fact]
        public void Folders_that_cannot_be_made_are_reported_and_the_others_still_made()
        {
            var data = InHive("data");
            Directory.CreateDirectory(data);
            // A file named logs takes the place where that folder belongs, so creating the folder
            // must fail.
            File.WriteAllText(Path.Combine(data, "logs"), "a file where the logs folder belongs");
            using var paths = ApplicationPaths.FromRegistry(new HiveValues(data: data, path: InHive("install")));
            var errors = new List<Exception>();

            // With a callback, each failure is collected and the remaining folders are still
            // created.
            paths.EnsureInstallInfoExist(errors.Add);

            Assert.NotEmpty(errors);
            Assert.True(Directory.Exists(paths.SettingsDir.FullName));
            // Without a callback, the failure is thrown as an IOException.
            Assert.Throws<IOException>(() => paths.EnsureInstallInfoExist());
        }
    }
}
