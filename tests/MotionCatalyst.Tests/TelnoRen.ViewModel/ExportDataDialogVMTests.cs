/*
 * Runs ExportDataDialogVM over a real SettingsModel in a temp directory, so options chosen in one
 * dialog are written to disk and read by the next one built by NewDialog. The TSV exporter and the
 * please-wait model are recording doubles, and their recorded calls are what the tests assert on.
 * Each dialog exports takes 7 and 9; only the ExportKeyMetrics feature flag differs between
 * dialogs. xUnit makes one class instance per test, so each test gets its own directory, which
 * Dispose deletes together with its contents.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.ViewModel.Dialogs;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The export dialog's options, seeded from and saved to the program's settings files, become the export call
/// (ExportDataDialogVM over the real SettingsModel; the TSV exporter and the please-wait list are recording doubles).
/// </summary>
public sealed class ExportDataDialogVMTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("mc-export-");
    private readonly ITsvDataExporter _exporter = Fake.Of<ITsvDataExporter>();
    private readonly IPleaseWaitModel _pleaseWait = Fake.Of<IPleaseWaitModel>();

    public ExportDataDialogVMTests() => VmTestEnvironment.Init();

    public void Dispose() => _dir.Delete(true);

    /// <summary>
    /// The flag is reached through the feature flags model's KeyMetrics category, as an observable
    /// property holding the given value.
    /// </summary>
    private ExportDataDialogVM NewDialog(bool exportKeyMetricsFlag) =>
        new([7, 9],
            Fake.Of<IFeatureFlagsModel>(("KeyMetrics", Fake.Of<IKeyMetricsFlagsModel>(("ExportKeyMetrics", new ObservableProperty<bool>(exportKeyMetricsFlag))))),
            _pleaseWait, Fake.Of<IUnitOfWork>(), new SettingsModel(_dir), _exporter, Fake.Of<ITakeStatsModel>());

    [Fact]
    public async Task ChosenOptions_AreSaved_AndOnlyTheDataExportRunsWithTheirTypes()
    {
        var dialog = NewDialog(exportKeyMetricsFlag: true);
        dialog.IsExportRecordingChecked = false;
        dialog.IsExportRawDataChecked = true;
        dialog.IsDataOptionKeyMetricsChecked = false;
        dialog.IsDataOptionPressureDataChecked = true;
        var asked = false;
        dialog.StartExportAction += () => asked = true;

        // The command raises StartExportAction; HandleExport then runs the export for the chosen
        // directory.
        dialog.ExportCommand.Execute(null);
        await dialog.HandleExport(_dir.FullName);

        Assert.True(asked);
        // Exactly one exporter call is expected.
        var call = Assert.Single(Fake.Of(_exporter).Calls);
        Assert.Equal("ExportAsync", call.Name);
        Assert.Equal(_dir.FullName, ((DirectoryInfo)call.Args[0]!).FullName);
        Assert.Equal(new[] { 7, 9 }, (int[])call.Args[1]!);
        // Raw data and pressure data are checked and key metrics are not, so the types are RawData
        // | PressureData.
        Assert.Equal(TsvDataTypeEnum.RawData | TsvDataTypeEnum.PressureData, call.Args[2]);
        // The fourth argument is the single-file grouping of key metrics, here false.
        Assert.Equal(false, call.Args[3]);
        // The recording box is unchecked: no recording export was started.
        Assert.Empty(Fake.Of(_pleaseWait).Calls);
        // The choices were written to General.Settings and come back in a new dialog.
        var reopened = NewDialog(exportKeyMetricsFlag: true);
        // The reopened dialog reads the same settings directory, so it shows the saved choices.
        Assert.False(reopened.IsExportRecordingChecked);
        Assert.True(reopened.IsExportRawDataChecked);
        Assert.False(reopened.IsDataOptionKeyMetricsChecked);
        Assert.True(reopened.IsDataOptionPressureDataChecked);
    }

    /// <summary>Key metrics (and their single-file grouping) are exported only while the licence flag allows it.</summary>
    [Theory]
    [InlineData(true, TsvDataTypeEnum.RawData | TsvDataTypeEnum.KeyMetrics, true)]
    [InlineData(false, TsvDataTypeEnum.RawData, false)]
    public async Task KeyMetricsAndGrouping_FollowTheExportKeyMetricsFlag(bool flag, TsvDataTypeEnum expectedTypes, bool expectedOneFile)
    {
        // This dialog never exports; setting its options only writes them to the settings.
        var first = NewDialog(exportKeyMetricsFlag: true);
        first.IsExportRecordingChecked = false;
        first.IsExportRawDataChecked = true;
        first.IsGroupKeyMetricsOneFileChecked = true;

        var dialog = NewDialog(flag);
        await dialog.HandleExport(_dir.FullName);

        // With the flag on, the key metrics option is enabled; with it off, it is disabled.
        Assert.Equal(flag, dialog.IsDataOptionKeyMetricsEnabled);
        // The saved grouping choice shows as checked only while the flag allows key metrics.
        Assert.Equal(flag, dialog.IsGroupKeyMetricsOneFileChecked);
        var call = Assert.Single(Fake.Of(_exporter).Calls);
        // Flag on gives RawData | KeyMetrics grouped in one file; flag off gives RawData alone and
        // no grouping.
        Assert.Equal(expectedTypes, call.Args[2]);
        Assert.Equal(expectedOneFile, call.Args[3]);
    }
}
