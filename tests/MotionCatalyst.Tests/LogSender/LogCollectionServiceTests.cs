/*
 * Drives LogCollectionService.CollectFilesIntoZip against a fresh temporary folder tree for each
 * test. The constructor builds ApplicationPaths and creates its log and settings folders. Log and
 * Setting fill those folders. Collect writes the zip to a separate folder and returns the result
 * together with the sorted entry names. The tests check which logs and settings are picked, the
 * newest-first size cap, the two-week age rule with its fallback, and how a missing log folder is
 * reported.
 */
using System.IO.Compression;
using LogSender;
using TelnoRen.Installation.Info;
using Xunit;

namespace MotionCatalyst.Tests.LogSenderTool
{
    /// <summary>
    /// The LogSender zip job (LogSenderVM -> LogSenderService.LoadLogFiles -> LogCollectionService.CollectFilesIntoZip),
    /// driven at LogCollectionService: LogSenderVM needs WPF to load and LogSenderService reads the data folder from the registry.
    /// </summary>
    public sealed class LogCollectionServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder tree, and
        /// Dispose removes it recursively.
        /// </summary>
        private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("logsender-test-");
        private readonly ApplicationPaths _paths;

        public LogCollectionServiceTests()
        {
            var data = Path.Combine(_root.FullName, "data");
            _paths = new ApplicationPaths(Path.Combine(data, "db"), data, Path.Combine(_root.FullName, "install"));
            Directory.CreateDirectory(_paths.LogsDir.FullName);
            Directory.CreateDirectory(_paths.SettingsDir.FullName);
        }

        public void Dispose() => _root.Delete(true);

        private FileInfo Log(string name, int bytes = 100, int daysOld = 0)
        {
            var file = new FileInfo(Path.Combine(_paths.LogsDir.FullName, name));
            var content = new byte[bytes];
            // Seeding from the name gives each file its own content. Since the bytes barely
            // compress, the zip grows by about the raw file size, which the size-cap test depends
            // on.
            new Random(name.GetHashCode()).NextBytes(content); // random bytes do not compress
            File.WriteAllBytes(file.FullName, content);
            // Set after the write, because writing the content would reset the timestamp.
            file.LastWriteTimeUtc = DateTime.UtcNow.AddDays(-daysOld);
            return file;
        }

        private void Setting(string name) => File.WriteAllText(Path.Combine(_paths.SettingsDir.FullName, name), "<settings />");

        private (LogCollectionResult Result, string[] Entries) Collect(double maxZipMb = 1)
        {
            // Kept outside the logs and settings folders, so the zip is not collected into itself.
            var zip = new FileInfo(Path.Combine(_root.FullName, "out", "files.zip"));
            zip.Directory!.Create();
            var result = new LogCollectionService(_ => { }, _paths, maxZipMb).CollectFilesIntoZip(zip);
            // A failed collection may leave no zip behind, so nothing is opened.
            if (!result.Success)
                return (result, Array.Empty<string>());
            using var archive = ZipFile.OpenRead(result.LogCollectionFile);
            // Backslashes are turned into forward slashes and the names are sorted ordinally, so
            // the expected arrays match on every platform and in any entry order.
            return (result, archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void Collects_the_log_files_and_xml_settings_into_the_zip()
        {
            Log("log.txt");
            Log("log.txt.1");
            Log("log_error.txt");
            Log("log_nh.txt");
            Log("other.txt");
            Setting("program.xml");
            Setting("notes.txt");

            var (result, entries) = Collect();

            Assert.True(result.Success);
            // log.txt, log.txt.1, log_error.txt and log_nh.txt are counted, while other.txt is
            // not. Of the settings, only program.xml is counted, because notes.txt is not XML.
            Assert.Equal(4, result.LogFileCount);
            Assert.Equal(1, result.SettingsFileCount);
            Assert.Equal(new[] { "Logs/log.txt", "Logs/log.txt.1", "Logs/log_error.txt", "Logs/log_nh.txt", "Settings/program.xml" }, entries);
            Assert.True(result.TotalSizeMb > 0);
        }

        [Fact]
        public void Stops_adding_logs_once_the_zip_passes_the_size_cap_keeping_the_newest()
        {
            // 60 kB each, newest first: log.txt, log.txt.1, log.txt.2, log.txt.3.
            for (int i = 0; i < 4; i++)
            {
                var file = Log(i == 0 ? "log.txt" : $"log.txt.{i}", 60 * 1024);
                // Overrides the write time that Log set, making log.txt the newest, then each
                // later number one hour older.
                file.LastWriteTimeUtc = DateTime.UtcNow.AddHours(-i);
            }

            // With a 0.1 MB cap, the first 61,440-byte file stays under it. The second brings the
            // total to 122,880 bytes, which passes the cap, so it is added and collection stops.
            var (result, entries) = Collect(maxZipMb: 0.1);

            // The file that crosses 0.1 MB is still kept; nothing after it.
            Assert.Equal(2, result.LogFileCount);
            Assert.Equal(new[] { "Logs/log.txt", "Logs/log.txt.1" }, entries);
        }

        [Fact]
        public void Logs_older_than_two_weeks_are_left_out_unless_none_is_newer()
        {
            Log("log.txt", daysOld: 20);
            Log("log.txt.1", daysOld: 30);

            // Both files are older than two weeks, so the service falls back to the newest of them
            // rather than sending no logs.
            var (onlyOld, oldEntries) = Collect();
            Assert.Equal(new[] { "Logs/log.txt" }, oldEntries); // the newest old one, so something is sent
            Assert.Equal(1, onlyOld.LogFileCount);

            // Once a recent log exists, both old ones are dropped.
            Log("log_error.txt");
            var (_, entries) = Collect();
            Assert.Equal(new[] { "Logs/log_error.txt" }, entries);
        }

        [Fact]
        public void An_empty_log_folder_gives_a_zip_with_the_settings_only()
        {
            Setting("program.xml");

            var (result, entries) = Collect();

            Assert.True(result.Success);
            Assert.Equal(0, result.LogFileCount);
            Assert.Equal(new[] { "Settings/program.xml" }, entries);
        }

        [Fact]
        public void A_missing_log_folder_fails_with_DirectoryNotFound()
        {
            // The folder is still empty, so a non-recursive Delete succeeds.
            _paths.LogsDir.Delete();

            var (result, _) = Collect();

            Assert.False(result.Success);
            // The failure comes back in the result rather than as a thrown exception.
            Assert.IsType<DirectoryNotFoundException>(result.Exception);
        }
    }
}
