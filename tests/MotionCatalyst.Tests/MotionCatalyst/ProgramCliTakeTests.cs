using System.IO.Compression;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;
using Microsoft.Data.Sqlite;
using MotionCatalyst.Tests.TelnoRenModel;
using MotionCatalyst.Tests.VideoFFmpeg;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Persistence.Export;
using UnitsNet;
using Xunit;
using PlateFile = MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace MotionCatalyst.Tests.ProgramCli
{
    /// <summary>
    /// The take-file commands of Program.Main on a .take file the program's own exporter writes: a student's take with
    /// one force plate recording (3 frames, rotated 90° counter-clockwise: the analysis turns plates in quarter turns only).
    /// </summary>
    public sealed partial class ProgramCliTests
    {
        private const int FrameCount = 3;

        private FileInfo MakeTake(string dirName)
        {
            // The exporter probes clips with ffprobe beside the program (see TakeExportImportTests).
            TakeExportImportTests.EnsureFfprobeBesideTheProgram();
            var take = MakeTakeEntity(_root.CreateSubdirectory("work_" + dirName));
            return TakeExporter.Export(take, _root.CreateSubdirectory(dirName), "swing.take");
        }

        /// <summary>The take entity, its force plate file written into <paramref name="work"/>.</summary>
        internal static Take MakeTakeEntity(DirectoryInfo work)
        {
            var channels = new[] { 0, 1, 2, 3, 4, 5 };
            var frames = Enumerable.Range(1, FrameCount)
                .Select(i => new RawForceSample(channels, channels.Select(c => (float)(c * 10 + i)).ToArray(), TimeSpan.FromMilliseconds(i)))
                .ToArray();
            var forceFile = Path.Combine(work.FullName, "take_forceplate_1.pbuf");
            using (var serializer = new ForcePlateDataSerializer())
            {
                serializer.SaveDataToDisk(new ForceData(ForcePlateDataVersion.V2, ForcePlateDeviceType.Torbetro, Angle.FromDegrees(90), frames), forceFile);
            }
            var take = new Take
            {
                Comment = "cli",
                Date = new DateTime(2024, 5, 6, 10, 0, 0, DateTimeKind.Utc),
                Session = new SessionStudent
                {
                    Name = "Practice",
                    Date = new DateTime(2024, 5, 6, 9, 0, 0, DateTimeKind.Utc),
                    Student = new Student { FirstName = "Ada", LastName = "Lovelace" },
                },
            };
            // A single force plate setup, so that the raw data export has a plate layout for the recording.
            take.Data.SensorPlate = new() { Version = 36 };
            take.Data.ForcePlates.Add(new PlateFile { FilePathAbsolute = forceFile, ForcePlateId = new ForcePlateIdentifier("FP1", ForcePlateDeviceType.Torbetro).ToStringId() });
            return take;
        }

        private object QueryHive(string sql)
        {
            var database = Path.Combine(Hive, "ProgramData", "TelnoRenDB.s3db");
            using var connection = new SqliteConnection($"Data Source={database};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        private long CountTakes() => (long)QueryHive("SELECT COUNT(*) FROM Take");

        [Fact]
        public async Task Import_takes_adds_the_take_with_its_student_once()
        {
            var take = MakeTake("takes");

            var (exitCode, output, _) = await RunAsync("import-takes", "-d", take.DirectoryName!, "--hiveDir", Hive);

            Assert.Equal(0, exitCode);
            Assert.Contains("Import complete: 1 imported, 0 skipped, 0 failed", output);
            Assert.Equal(new (string, long?)[] { ("Ada", null) }, ReadStudents());
            Assert.Equal(1, CountTakes());

            // The same file again is recognised as already imported.
            (exitCode, output, _) = await RunAsync("import-takes", "-d", take.DirectoryName!, "--hiveDir", Hive);

            Assert.Equal(0, exitCode);
            Assert.Contains("Import complete: 0 imported, 1 skipped, 0 failed", output);
            Assert.Equal(1, CountTakes());
        }

        // The take's plate is at 90°. "=a" or "a" sets the angle (0..359); "+a"/"-a" turns it, wrapping into 0..359.
        [Theory]
        [InlineData("=180", 180)]
        [InlineData("0", 0)]
        [InlineData("+10", 100)]
        [InlineData("-100", 350)]
        [InlineData("+270", 0)]
        public async Task Adjust_forceplate_rotation_writes_a_copy_with_the_new_angle(string rotation, int expectedDegrees)
        {
            var take = MakeTake("in");
            var outDir = Path.Combine(_root.FullName, "out");

            var (exitCode, output, _) = await RunAsync("adjust-forceplate-rotation", "-i", take.FullName, "-o", outDir, "-r", rotation);

            Assert.Equal(0, exitCode);
            var result = Path.Combine(outDir, take.Name);
            Assert.Contains($"Created {result}", output);
            var unpacked = _root.CreateSubdirectory("unpacked");
            ZipFile.ExtractToDirectory(result, unpacked.FullName);
            using var serializer = new ForcePlateDataSerializer();
            var data = serializer.LoadDataFromFile(Path.Combine(unpacked.FullName, "take_forceplate_1.pbuf"), out _);
            Assert.Equal(expectedDegrees, data.RotationCcw.Degrees);
            Assert.Equal(FrameCount, data.Count);
            // The source file keeps its angle.
            ZipFile.ExtractToDirectory(take.FullName, unpacked.CreateSubdirectory("source").FullName);
            Assert.Equal(90, serializer.LoadDataFromFile(Path.Combine(unpacked.FullName, "source", "take_forceplate_1.pbuf"), out _).RotationCcw.Degrees);
        }

        // An absolute angle out of 0..359 or a value that is no number fails that file only: nothing is written for it.
        [Theory]
        [InlineData("=360", "Absolute rotation must be between 0 and 359 degrees.")]
        [InlineData("+ten", "Invalid relative rotation value.")]
        public async Task Adjust_forceplate_rotation_rejects_a_bad_angle(string rotation, string expectedError)
        {
            var take = MakeTake("in");
            var outDir = Path.Combine(_root.FullName, "out");

            var (exitCode, _, error) = await RunAsync("adjust-forceplate-rotation", "-i", take.FullName, "-o", outDir, "-r", rotation);

            Assert.Equal(0, exitCode);
            Assert.Contains("Error processing swing.take: " + expectedError, error);
            Assert.False(File.Exists(Path.Combine(outDir, take.Name)));
        }

        [Fact]
        public async Task Convert_take_to_raw_data_writes_the_force_frames_as_tsv()
        {
            var take = MakeTake("takes");
            var outDir = Path.Combine(_root.FullName, "raw");

            var (exitCode, output, error) = await RunAsync("convert-take-to-raw-data", "-s", take.FullName, "-d", outDir);

            Assert.True(exitCode == 0, error);
            Assert.Contains("Conversion completed successfully.", output);
            // <dest>/<take file name>/<recording name>/data-force-<plate id>.tsv: one row per frame.
            var forceFile = Assert.Single(Directory.GetFiles(Path.Combine(outDir, "swing"), "data-force-FP1.tsv", SearchOption.AllDirectories));
            var rows = File.ReadAllLines(forceFile).Select(l => l.Split('\t')).ToArray();
            Assert.Equal(new[] { "Time", "Fx", "Fy", "Fz", "Mx", "My", "Mz", "CopX", "CopY" }, rows[0]);
            Assert.Equal(new[] { "21", "22", "23" }, rows.Skip(1).Select(r => r[3]));
        }

        [Fact]
        public async Task Convert_take_to_raw_data_keeps_same_named_takes_of_subfolders_apart()
        {
            MakeTake(Path.Combine("takes", "a"));
            // A take a minute later, so that it is not taken for the first one already imported.
            var later = MakeTakeEntity(_root.CreateSubdirectory("work_b"));
            later.Date = later.Date.AddMinutes(1);
            TakeExporter.Export(later, _root.CreateSubdirectory(Path.Combine("takes", "b")), "swing.take");
            var outDir = Path.Combine(_root.FullName, "raw");

            var (exitCode, output, error) = await RunAsync("convert-take-to-raw-data", "-s", Path.Combine(_root.FullName, "takes"), "-d", outDir, "-r", "-p", "1");

            Assert.True(exitCode == 0, error);
            Assert.Contains("Processed 2 files", output);
            // <dest>/<take path below the source folder>/...: one folder per take file.
            Assert.Single(Directory.GetFiles(Path.Combine(outDir, "a", "swing"), "data-force-FP1.tsv", SearchOption.AllDirectories));
            Assert.Single(Directory.GetFiles(Path.Combine(outDir, "b", "swing"), "data-force-FP1.tsv", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task Import_videos_makes_a_take_per_clip_for_the_user()
        {
            var ffmpeg = VideoProbeTests.FindTool("ffmpeg");
            if (ffmpeg == null || VideoProbeTests.FindTool("ffprobe") == null)
            {
                // The clips are probed by running ffprobe; without FFmpeg on the machine there is nothing to run.
                return;
            }
            // The command finds ffprobe beside the program (see TakeExportImportTests).
            TakeExportImportTests.EnsureFfprobeBesideTheProgram();
            await RunAsync("import-users-from-csv", "-f", WriteCsv("FirstName,LastName\nAda,Lovelace\n"), "-d", Hive);
            var videos = _root.CreateSubdirectory("videos");
            VideoProbeTests.RunFFmpeg(ffmpeg, $"-v error -f lavfi -i testsrc=duration=1:size=160x120:rate=25 -c:v mpeg4 \"{Path.Combine(videos.FullName, "clip.MP4")}\"");
            // Not a video extension: left alone.
            File.WriteAllText(Path.Combine(videos.FullName, "notes.txt"), "x");

            var (exitCode, output, _) = await RunAsync("import-videos", "-d", videos.FullName, "--hiveDir", Hive, "-u", "Ada Lovelace");

            Assert.Equal(0, exitCode);
            Assert.Contains("Found 1 video files", output);
            Assert.Contains("Import complete: 1 imported", output);
            Assert.Equal(1, CountTakes());
            Assert.Equal(160L, QueryHive("SELECT SizeWidth FROM VideoClip WHERE Name = 'clip.MP4'"));
        }
    }
}
