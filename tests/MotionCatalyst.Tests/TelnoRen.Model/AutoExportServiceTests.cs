/*
 * Drives the raw-data half of AutoExportService with fakes for the settings, the TSV exporter and
 * the export history. Each test can then read back exactly which exporter call was made and which
 * history entries were written. EnableRawData turns raw-data export on, turns take-file export off
 * and points the export at a temporary root. The test then calls ExportAsync for one take and
 * checks the result code, the exporter call and the history. The cases cover subfolder options,
 * checked options mapped to data types, a missing folder, an exporter failure, both exports off,
 * and a failing take-file export.
 */
using System.Collections.Concurrent;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Export.AutoExport;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.Model.Interfaces.Export.RawData;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// Auto-export of a new take, raw-data half: which takes/settings lead to an export, which data types are asked
/// for, where the files go, and what the export history records. The take-file half goes through TakeExporter
/// (tested with the .take export/import) and is switched off here.
/// </summary>
public sealed class AutoExportServiceTests : IDisposable
{
    /// <summary>
    /// A static constructor runs once for the class; the IsInitialized check leaves an already
    /// configured logger untouched.
    /// </summary>
    static AutoExportServiceTests()
    {
        // The service logs through the Model logger, which the program sets up at start.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    /// <summary>
    /// Each test gets its own class instance, and with it its own temporary root, fakes and take;
    /// Dispose removes the root and everything exported into it.
    /// </summary>
    private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("ht2_autoexport_");
    private readonly FakeSettings _settings = new();
    private readonly FakeTsvExporter _exporter = new();
    private readonly FakeHistory _history = new();
    /// <summary>
    /// The take ID is what the exporter must receive, and the take date names the folder for the
    /// by-date subfolder options.
    /// </summary>
    private readonly Take _take = new() { Id = 42, Date = new DateTime(2024, 3, 5, 14, 30, 0) };

    public void Dispose() => _root.Delete(recursive: true);

    /// <summary>
    /// Tests change settings through this property after the service exists; the service is given
    /// this same FakeSettings instance.
    /// </summary>
    private AutoExportSettings AutoExport => _settings.General.AutoExport;

    private AutoExportService CreateService() => new(_settings, _exporter, _history);

    private void EnableRawData(AutoExportSubfolderOption option)
    {
        AutoExport.AutoExportTakeFilesEnabled = false;
        AutoExport.AutoExportRawDataEnabled = true;
        AutoExport.RawDataExportFolderPath = _root.FullName;
        AutoExport.RawDataExportSubfolderOption = option;
    }

    [Fact]
    public async Task NewTake_RawDataEnabled_ExportsTheTakeIntoItsOwnFolderAndRecordsSuccess()
    {
        EnableRawData(AutoExportSubfolderOption.ByRecordingName);
        // The recording name comes from the file-storage naming and must appear both as the folder
        // name and in the history entry.
        var takeName = FileStorageService.GetTakeFileName(_take);

        var result = await CreateService().ExportAsync(_take);

        Assert.Equal(AutoExportResult.Completed, result);
        var call = Assert.Single(_exporter.Calls);
        var expectedDir = Path.Combine(_root.FullName, takeName);
        Assert.Equal(expectedDir, call.Directory.FullName);
        Assert.True(Directory.Exists(expectedDir));
        Assert.Equal(new[] { 42 }, call.TakeIds);
        // Defaults: raw data + key metrics checked, video unchecked, pressure data unchecked.
        Assert.Equal((TsvDataTypeEnum.RawData | TsvDataTypeEnum.KeyMetrics) & ~TsvDataTypeEnum.Video, call.Types);
        // The service creates the target folder itself and asks the exporter neither to add a
        // subfolder nor to show progress.
        Assert.False(call.CreateSubdirectory);
        Assert.False(call.ShowProgress);
        Assert.False(call.Prefix);
        var entry = Assert.Single(_history.Entries);
        // One successful raw-data entry, named after the recording, with no error text.
        Assert.Equal((AutoExportOperationType.ExportRawData, takeName, true, (string)null), entry);
    }

    [Theory]
    [InlineData(AutoExportSubfolderOption.None, false, false, false)]
    [InlineData(AutoExportSubfolderOption.ByDate, true, false, false)]
    [InlineData(AutoExportSubfolderOption.ByRecordingName, false, true, true)]
    [InlineData(AutoExportSubfolderOption.ByDateAndRecordingName, true, true, true)]
    public async Task SubfolderOption_DecidesFolderAndWhetherFilesArePrefixedWithTheRecordingName(
        AutoExportSubfolderOption option, bool dateFolder, bool nameFolder, bool ownFolder)
    {
        EnableRawData(option);
        var takeName = FileStorageService.GetTakeFileName(_take);

        await CreateService().ExportAsync(_take);

        var expected = _root.FullName;
        // ByDate adds a folder named for the take date and ByRecordingName a folder named for the
        // recording; the combined option nests the name folder inside the date folder.
        if (dateFolder) expected = Path.Combine(expected, "2024-03-05");
        if (nameFolder) expected = Path.Combine(expected, takeName);
        var call = Assert.Single(_exporter.Calls);
        Assert.Equal(expected, call.Directory.FullName);
        // Takes that share a folder get the recording name as file prefix, so they do not overwrite each other.
        Assert.Equal(!ownFolder, call.Prefix);
    }

    /// <summary>
    /// Raw data alone with video unchecked asks for RawData without the Video bits, and adding
    /// video keeps them. Key metrics plus pressure without raw data asks for exactly those two.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, false, TsvDataTypeEnum.RawData & ~TsvDataTypeEnum.Video)]
    [InlineData(true, false, false, true, TsvDataTypeEnum.RawData)]
    [InlineData(false, true, true, false, TsvDataTypeEnum.KeyMetrics | TsvDataTypeEnum.PressureData)]
    public async Task CheckedOptions_BecomeTheDataTypesAskedFor(bool raw, bool keyMetrics, bool pressure, bool video, TsvDataTypeEnum expected)
    {
        EnableRawData(AutoExportSubfolderOption.None);
        AutoExport.RawDataOptionRawDataChecked = raw;
        AutoExport.RawDataOptionKeyMetricsChecked = keyMetrics;
        AutoExport.RawDataOptionPressureDataChecked = pressure;
        AutoExport.RawDataOptionIncludeVideoChecked = video;
        AutoExport.RawDataOptionGroupKeyMetricsChecked = true;

        await CreateService().ExportAsync(_take);

        var call = Assert.Single(_exporter.Calls);
        Assert.Equal(expected, call.Types);
        // The group option becomes the exporter's single key-metrics-file flag.
        Assert.True(call.SingleKeyMetricsFile);
    }

    [Fact]
    public async Task NoDataTypeChecked_NothingIsExportedAndAFailureIsRecorded()
    {
        EnableRawData(AutoExportSubfolderOption.None);
        AutoExport.RawDataOptionRawDataChecked = false;
        AutoExport.RawDataOptionKeyMetricsChecked = false;
        AutoExport.RawDataOptionPressureDataChecked = false;

        // Having nothing to export still ends as Completed; the problem shows only as a failed
        // history entry.
        var result = await CreateService().ExportAsync(_take);

        Assert.Equal(AutoExportResult.Completed, result);
        Assert.Empty(_exporter.Calls);
        var entry = Assert.Single(_history.Entries);
        Assert.False(entry.Success);
        Assert.Equal("No data types selected", entry.Error);
    }

    [Fact]
    public async Task NoExportFolder_ReportsNoExportFolderConfiguredWithoutExporting()
    {
        EnableRawData(AutoExportSubfolderOption.None);
        // A whitespace-only path counts as no folder.
        AutoExport.RawDataExportFolderPath = "  ";

        var result = await CreateService().ExportAsync(_take);

        Assert.Equal(AutoExportResult.NoExportFolderConfigured, result);
        Assert.Empty(_exporter.Calls);
        var entry = Assert.Single(_history.Entries);
        Assert.Equal(AutoExportOperationType.ExportRawData, entry.Type);
        Assert.False(entry.Success);
        Assert.Equal("No export folder configured", entry.Error);
    }

    [Fact]
    public async Task ExporterFails_FailureIsRecordedAndReachesTheCaller()
    {
        EnableRawData(AutoExportSubfolderOption.None);
        _exporter.Failure = new IOException("disk full");

        // The exporter's faulted task reaches the caller as the same exception, and the failure is
        // recorded with its message.
        var ex = await Assert.ThrowsAsync<IOException>(() => CreateService().ExportAsync(_take));

        Assert.Equal("disk full", ex.Message);
        var entry = Assert.Single(_history.Entries);
        Assert.False(entry.Success);
        Assert.Equal("disk full", entry.Error);
    }

    [Fact]
    public async Task BothExportsOff_ServiceIsDisabledAndDoesNothing()
    {
        AutoExport.AutoExportTakeFilesEnabled = false;
        AutoExport.AutoExportRawDataEnabled = false;
        AutoExport.RawDataExportFolderPath = _root.FullName;
        var service = CreateService();

        // With both exports off, ExportAsync returns Completed without any exporter call or
        // history entry.
        Assert.False(service.IsEnabled);
        Assert.Equal(AutoExportResult.Completed, await service.ExportAsync(_take));
        Assert.Empty(_exporter.Calls);
        Assert.Empty(_history.Entries);

        // IsEnabled reads the current settings, so turning raw-data export on after construction
        // enables the same service.
        AutoExport.AutoExportRawDataEnabled = true;
        Assert.True(service.IsEnabled);
    }

    [Fact]
    public async Task TakeFileExportWithoutFolder_IsRecordedAndRawDataStillRuns()
    {
        EnableRawData(AutoExportSubfolderOption.None);
        AutoExport.AutoExportTakeFilesEnabled = true;
        AutoExport.TakeExportFolderPath = string.Empty;

        // The take-file half fails for lack of a folder and decides the overall result, yet the
        // raw-data export still runs.
        var result = await CreateService().ExportAsync(_take);

        Assert.Equal(AutoExportResult.NoExportFolderConfigured, result);
        Assert.Single(_exporter.Calls);
        // The take-file attempt is recorded before the raw-data export.
        Assert.Equal(
            new[] { (AutoExportOperationType.ExportTake, false), (AutoExportOperationType.ExportRawData, true) },
            _history.Entries.Select(e => (e.Type, e.Success)).ToArray());
    }

    private sealed class FakeTsvExporter : ITsvDataExporter
    {
        /// <summary>
        /// Each call is stored as a tuple, with takeIds copied into an array so the assertions
        /// don't enumerate the caller's sequence again.
        /// </summary>
        public readonly List<(DirectoryInfo Directory, int[] TakeIds, TsvDataTypeEnum Types, bool SingleKeyMetricsFile, bool CreateSubdirectory, bool ShowProgress, bool Prefix)> Calls = new();
        public Exception Failure;

        public Task ExportAsync(DirectoryInfo directory, IEnumerable<int> takeIds, TsvDataTypeEnum typesToExport, bool exportSingleKeyMetricsFile,
            bool createSubdirectory = true, bool showProgress = true, bool prefixFilesWithRecordingName = false, CancellationToken ct = default)
        {
            Calls.Add((directory, takeIds.ToArray(), typesToExport, exportSingleKeyMetricsFile, createSubdirectory, showProgress, prefixFilesWithRecordingName));
            // When Failure is set, the call returns a faulted task instead of throwing
            // synchronously, so the service meets the error when it awaits.
            return Failure is null ? Task.CompletedTask : Task.FromException(Failure);
        }

        public void Clear() { }
    }

    internal sealed class FakeHistory : IAutoExportHistoryService
    {
        /// <summary>
        /// The queue keeps entries in the order they were recorded, which the ordering assertion
        /// relies on.
        /// </summary>
        public readonly ConcurrentQueue<(AutoExportOperationType Type, string FileName, bool Success, string Error)> Entries = new();

        /// <summary>
        /// The empty add and remove accessors accept subscriptions and never raise the events.
        /// </summary>
        public event Action<AutoExportHistoryEntry> HistoryEntryAdded { add { } remove { } }
        public event Action HistoryCleared { add { } remove { } }

        public AutoExportHistoryEntry RecordOperation(AutoExportOperationType operationType, string fileName, bool success, string errorDetails = null)
        {
            Entries.Enqueue((operationType, fileName, success, errorDetails));
            // No entry object is returned; the tests read only the queued tuples.
            return null;
        }

        public IReadOnlyList<AutoExportHistoryEntry> GetHistory(int maxEntries = 100) => Array.Empty<AutoExportHistoryEntry>();
        public int ClearHistory() => 0;
    }

    internal sealed class FakeSettings : ISettingsModel
    {
        /// <summary>
        /// Only General holds a real object; every other category returns null.
        /// </summary>
        public GeneralSettings General { get; } = new();
        public DirectoryInfo SettingsDirectory => null;
        public CaptureSettings Capture => null;
        public DebugSettings Debug => null;
        public GuiSettings Gui => null;
        public PrivacySettings Privacy => null;
        public HardwareSettings Hardware => null;
        public LessonSettings Lesson => null;
        public MailSettings Mail => null;
        public NotificationSettings Notifications => null;
        public VideoCaptureSettings Video => null;
        public WindowSettings Windows => null;
        public DeviceLayoutSettings DeviceLayout => null;
        public MotionCaptureSettings MotionCaptureSettings => null;
        public StationSettings Station => null;
        public StationCalibrationSettings StationCalibration => null;
        public void Save() { }
        public void SetDefaultSettingsForBranding(MotionCatalystLicense.LicenseSoftwareBranding licenseInformationBranding) { }
    }
}
