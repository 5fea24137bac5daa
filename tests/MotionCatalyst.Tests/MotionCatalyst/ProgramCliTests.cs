using Microsoft.Data.Sqlite;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using Xunit;

namespace MotionCatalyst.Tests.ProgramCli
{
    // Program.Main swaps nothing global itself, but these tests capture Console.Out/Error and one sets the current
    // directory (MotionCatalyst.args is read from it), so they run alone.
    [CollectionDefinition(nameof(ProgramCliTests), DisableParallelization = true)]
    public class ProgramCliCollection { }

    /// <summary>
    /// The command-line jobs of MotionCatalyst.exe, run in-process through Program.Main with a temp hive directory
    /// (-d/--hiveDir). Only commands that load no WPF are run; the default command (start the GUI) is not.
    /// </summary>
    [Collection(nameof(ProgramCliTests))]
    public sealed partial class ProgramCliTests : IDisposable
    {
        private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("mc_cli_");

        // Below /tmp: Program.Main rewrites an argument starting with "/d" or "/p" into "-d"/"-p".
        private string Hive => Path.Combine(_root.FullName, "hive");

        public void Dispose() => _root.Delete(true);

        private static async Task<(int ExitCode, string Output, string Error)> RunAsync(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var oldOut = Console.Out;
            var oldError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                var exitCode = await global::MotionCatalyst.Program.Main(args);
                return (exitCode, output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }

        private string WriteCsv(string text)
        {
            var path = Path.Combine(_root.FullName, "users.csv");
            File.WriteAllText(path, text);
            return path;
        }

        private string ReadLicenseKey()
        {
            // The hive keeps its data in <hive>/ProgramData (AppRegistryServiceForHive).
            var dataDir = Path.Combine(Hive, "ProgramData");
            using var paths = new ApplicationPaths(dataDir, dataDir, Path.Combine(Hive, "Application"));
            using var package = new LicenseDiskPackage(paths);
            return package.LicenseKey;
        }

        private List<(string FirstName, long? Handedness)> ReadStudents()
        {
            var database = Path.Combine(Hive, "ProgramData", "TelnoRenDB.s3db");
            using var connection = new SqliteConnection($"Data Source={database};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT FirstName, Handedness FROM Student ORDER BY FirstName";
            using var reader = command.ExecuteReader();
            var students = new List<(string, long?)>();
            while (reader.Read())
            {
                students.Add((reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetInt64(1)));
            }
            return students;
        }

        [Fact]
        public async Task Help_lists_every_command()
        {
            var (exitCode, output, _) = await RunAsync("--help");

            Assert.Equal(0, exitCode);
            foreach (var command in new[]
                     {
                         "adjust-forceplate-rotation", "convert-take-to-raw-data", "export-all-takes", "export-diff-takes",
                         "import-database", "import ", "import-takes", "import-users-from-csv", "import-videos",
                         "move-database", "install-license",
                     })
            {
                Assert.Contains("  " + command, output);
            }
        }

        [Fact]
        public async Task Install_license_without_key_fails_and_writes_nothing()
        {
            var (exitCode, _, error) = await RunAsync("install-license", "-d", Hive);

            Assert.Equal(1, exitCode);
            Assert.Contains("Missing required option(s): -k|--key.", error);
            Assert.False(Directory.Exists(Hive));
        }

        // "/d" is the old switch form; Program.Main turns it into "-d".
        [Theory]
        [InlineData("-d")]
        [InlineData("/d")]
        public async Task Install_license_stores_the_trimmed_key_under_the_hive(string hiveSwitch)
        {
            var (exitCode, output, _) = await RunAsync("install-license", "-k", "  ABC-123  ", hiveSwitch, Hive);

            Assert.Equal(0, exitCode);
            Assert.Contains($"License installed to {Path.Combine(Hive, "ProgramData", "license")}", output);
            Assert.Equal("ABC-123", ReadLicenseKey());
        }

        [Fact]
        public async Task Without_arguments_the_args_file_in_the_current_directory_is_used()
        {
            var workDir = _root.CreateSubdirectory("work");
            // Arguments are split on spaces, tabs and line breaks.
            File.WriteAllText(Path.Combine(workDir.FullName, "MotionCatalyst.args"), $"install-license\t-k KEY-1\r\n-d {Hive}\n");
            var oldDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(workDir.FullName);
            try
            {
                var (exitCode, _, _) = await RunAsync();
                Assert.Equal(0, exitCode);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDir);
            }

            Assert.Equal("KEY-1", ReadLicenseKey());
        }

        [Fact]
        public async Task Import_users_from_csv_reads_handedness_and_headers_loosely()
        {
            // Headers match without regard to case and spaces; LeftHanded "1"/"true" is left, any other value right,
            // an empty cell leaves it unset.
            var csv = WriteCsv(" firstname ,LASTNAME,LeftHanded,Email\nAnn,Lee,1,a@x.org\nBob,Ray,false,\nCy,Tu,,\nDi,Vo,TRUE,\n");

            var (exitCode, output, _) = await RunAsync("import-users-from-csv", "-f", csv, "-d", Hive);

            Assert.Equal(0, exitCode);
            Assert.Contains("Import complete: 4 imported, 0 skipped, 0 failed", output);
            Assert.Equal(new (string, long?)[] { ("Ann", 1), ("Bob", 0), ("Cy", null), ("Di", 1) }, ReadStudents());
        }

        [Fact]
        public async Task Import_users_from_csv_skips_users_already_there()
        {
            var csv = WriteCsv("FirstName,LastName\nAnn,Lee\nBob,Ray\n");
            await RunAsync("import-users-from-csv", "-f", csv, "-d", Hive);
            // Full names are compared without regard to case.
            csv = WriteCsv("FirstName,LastName\nann,LEE\nCy,Tu\n");

            var (exitCode, output, _) = await RunAsync("import-users-from-csv", "-f", csv, "-d", Hive);

            Assert.Equal(0, exitCode);
            Assert.Contains("Skipped (already exists): ann LEE", output);
            Assert.Contains("Import complete: 1 imported, 1 skipped, 0 failed", output);
            Assert.Equal(3, ReadStudents().Count);
        }

        [Fact]
        public async Task Import_users_from_csv_stops_at_a_nameless_row_with_its_line_number()
        {
            var csv = WriteCsv("FirstName,LastName\nAnn,Lee\nBob,\n");

            var (exitCode, _, error) = await RunAsync("import-users-from-csv", "-f", csv, "-d", Hive);

            Assert.Equal(1, exitCode);
            Assert.Contains("Line 3: FirstName and LastName are required.", error);
            // The file is read before the hive is opened: nothing was imported.
            Assert.False(Directory.Exists(Hive));
        }

        [Fact]
        public async Task Import_takes_from_an_empty_directory_does_nothing()
        {
            var takes = _root.CreateSubdirectory("takes");

            var (exitCode, output, _) = await RunAsync("import-takes", "-d", takes.FullName, "--hiveDir", Hive);

            Assert.Equal(0, exitCode);
            Assert.Contains("No .take files found.", output);
            Assert.False(Directory.Exists(Hive));
        }

        // {0} is a path that does not exist, {1} an output directory, {2} the hive.
        [Theory]
        // Each file is handled on its own: a missing one is reported and the run goes on.
        [InlineData("adjust-forceplate-rotation -i {0} -o {1} -r +90", 0, "Error processing missing.take: Take file not found")]
        [InlineData("convert-take-to-raw-data -s {0} -d {1}", 1, "does not exist")]
        [InlineData("import-takes -d {0} --hiveDir {2}", 1, "Directory not found")]
        public async Task A_missing_source_is_reported(string commandLine, int expectedExitCode, string expectedError)
        {
            var missing = Path.Combine(_root.FullName, "missing.take");
            var outDir = Path.Combine(_root.FullName, "out");
            var args = commandLine.Split(' ').Select(a => string.Format(a, missing, outDir, Hive)).ToArray();

            var (exitCode, _, error) = await RunAsync(args);

            Assert.Equal(expectedExitCode, exitCode);
            Assert.Contains(expectedError, error);
            Assert.False(Directory.Exists(outDir) && Directory.EnumerateFileSystemEntries(outDir).Any());
        }
    }
}
