using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using TelnoRen.Installation.Info;
using MotionCatalyst.Logging;
using MotionCatalyst.Tests.VideoFFmpeg;
using TelnoRen.Model.Persistence.Export;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// A take is exported to a .take file (TakeExporter) and imported again by the importer the program
/// builds (TakeImporterFactory.Create: TakeMigrator with the default steps, TakeExportMapper.ToEntity).
/// </summary>
public sealed class TakeExportImportTests : IDisposable
{
    private readonly ApplicationPaths _paths = ApplicationPaths.FromTempDir("T1-take", createDirectories: true);
    private readonly DirectoryInfo _work;

    static TakeExportImportTests()
    {
        // Export and import log through the Model logger, which the program sets up at start.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        EnsureFfprobeBesideTheProgram();
    }

    /// <summary>
    /// The exporter's mapper makes an FFmpegProbeService, which requires ffprobe.exe beside MelraLin.Video.FFmpeg.dll
    /// (the program ships it there); it only runs it for a clip without size or duration, and these takes have no clips.
    /// The machine's ffprobe is linked there when it has one, else an empty file stands in for it.
    /// </summary>
    internal static void EnsureFfprobeBesideTheProgram()
    {
        var target = Path.Combine(AppContext.BaseDirectory, "ffprobe.exe");
        if (File.Exists(target)) return;
        var installed = VideoProbeTests.FindTool("ffprobe");
        try
        {
            if (installed != null) File.CreateSymbolicLink(target, installed);
            else File.WriteAllBytes(target, []);
        }
        catch (IOException) when (File.Exists(target))
        {
            // Another test class made it at the same time.
        }
    }

    public TakeExportImportTests()
    {
        _work = _paths.TempDir.CreateSubdirectory("work");
    }

    public void Dispose()
    {
        _paths.Dispose();
    }

    private TakeImporter CreateImporter(out FileStorageService fileStorage)
    {
        fileStorage = new FileStorageService(_paths);
        var deleteHelper = FileDeleteHelper.CreateWithoutRetry();
        return TakeImporterFactory.Create(deleteHelper, new TakeDataFilesService(fileStorage, deleteHelper), fileStorage);
    }

    [Fact]
    public void ExportedTake_ImportsWithItsDataAndFilesInTheStudentSessionFolder()
    {
        var forceFile = Path.Combine(_work.FullName, "take_forceplate_1.pbuf");
        var forceBytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        File.WriteAllBytes(forceFile, forceBytes);
        var sessionDate = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        var take = new Take
        {
            Id = 42,
            Comment = "round trip",
            Rating = (RatingEnum)3,
            Date = new DateTime(2024, 5, 6, 10, 0, 0, DateTimeKind.Utc),
            Session = new SessionStudent
            {
                Name = "Practice",
                Date = sessionDate,
                Student = new Student { FirstName = "Ada", LastName = "Lovelace" }
            }
        };
        take.Data.ForcePlates.Add(new ForceData { FilePathAbsolute = forceFile, ForcePlateId = "FP-1", LayoutDeviceId = "L1" });

        var exported = TakeExporter.Export(take, _work.CreateSubdirectory("export"));

        Assert.NotNull(exported);
        Assert.True(exported!.Exists);
        Assert.Equal(".take", exported.Extension);

        var imported = CreateImporter(out var fileStorage).Import(exported);

        Assert.Equal("round trip", imported.Comment);
        Assert.Equal((RatingEnum)3, imported.Rating);
        Assert.Equal(take.Date, imported.Date);
        Assert.Equal("Ada", imported.Session.Student.FirstName);
        Assert.Equal("Lovelace", imported.Session.Student.LastName);
        Assert.Equal(sessionDate, imported.Session.Date);
        var plate = Assert.Single(imported.Data.ForcePlates);
        Assert.Equal("FP-1", plate.ForcePlateId);
        Assert.Equal("L1", plate.LayoutDeviceId);
        // The data file was carried in the archive and moved into the student's session folder (format v14 and later
        // carry no birth year).
        var sessionDir = fileStorage.GetAndCreateStudentSessionFolder("Ada Lovelace", null, sessionDate);
        Assert.Equal(Path.Combine(sessionDir.FullName, "take_forceplate_1.pbuf"), plate.FilePathAbsolute);
        Assert.Equal(forceBytes, File.ReadAllBytes(plate.FilePathAbsolute));
    }

    [Fact]
    public void OlderTakeFile_IsMigratedStepByStepToTheCurrentVersion()
    {
        var take = new Take { Comment = "from v14", Date = new DateTime(2023, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
        var exported = TakeExporter.Export(take, _work.CreateSubdirectory("export"), "old.take");
        // Mark the archive as written by format version 14.
        using (var zip = System.IO.Compression.ZipFile.Open(exported!.FullName, System.IO.Compression.ZipArchiveMode.Update))
        {
            var entry = zip.GetEntry("data.xml")!;
            string xml;
            using (var reader = new StreamReader(entry.Open())) xml = reader.ReadToEnd();
            Assert.Contains("<ExporterVersion>16</ExporterVersion>", xml);
            entry.Delete();
            using var writer = new StreamWriter(zip.CreateEntry("data.xml").Open());
            writer.Write(xml.Replace("<ExporterVersion>16</ExporterVersion>", "<ExporterVersion>14</ExporterVersion>"));
        }
        var fileStorage = new FileStorageService(_paths);
        var migrator = TakeImporterFactory.CreateMigrator(new TakeDataFilesService(fileStorage, FileDeleteHelper.CreateWithoutRetry()));
        var outDir = _work.CreateSubdirectory("migrated");

        using (migrator.Migrate(exported, outDir))
        {
        }

        // The output folder stays the caller's; its data.xml now has the current version and the take's data.
        var migrated = new System.Xml.XmlDocument();
        migrated.Load(Path.Combine(outDir.FullName, "data.xml"));
        Assert.Equal("16", migrated.SelectSingleNode("Take/ExporterVersion")!.InnerText);
        Assert.Equal("from v14", migrated.SelectSingleNode("Take/Comment")!.InnerText);
    }

    [Fact]
    public void ImportOfAFileThatIsNoTakeArchive_ThrowsTakeImportExceptionNamingTheFile()
    {
        var notATake = new FileInfo(Path.Combine(_work.FullName, "broken.take"));
        File.WriteAllText(notATake.FullName, "this is not a zip archive");

        var ex = Assert.Throws<TakeImportException>(() => CreateImporter(out _).Import(notATake));

        Assert.Equal(notATake.FullName, ex.Path);
    }
}
