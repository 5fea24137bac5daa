/*
 * Backs a dialog where the user picks what to export for a set of takes, then runs that export.
 * Each option lives in an ObservableProperty that the constructor seeds from the saved export
 * settings, and most setters write the new value back to those settings. The export command only
 * raises StartExportAction, so the work starts when a caller passes a folder path to HandleExport.
 * HandleExport starts the recording export through the please-wait model and the TSV data export
 * through the exporter, then awaits both. Whether key metrics are offered depends on a feature
 * flag that is read once, at construction.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.ViewModel.Interfaces.Dialogs;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class ExportDataDialogVM : ViewModelDialogBase, IExportDataDialogVM
{
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly IUnitOfWork _repository;
    private readonly ISettingsModel _settingsModel;
    private readonly ITsvDataExporter _tsvDataExporter;

    /// <summary>
    /// Backing state for the dialog's options. The export methods read these fields directly, so an
    /// export uses the values they hold when HandleExport runs.
    /// </summary>
    private readonly ObservableProperty<bool> _isExportRecordingChecked;
    private readonly ObservableProperty<bool> _isExportRawDataChecked;
    private readonly ObservableProperty<bool> _isRecordingTakeFileChecked;
    private readonly ObservableProperty<bool> _isRecordingVideoOnlyChecked;
    private readonly ObservableProperty<bool> _isDataOptionRawDataChecked;
    /// <summary>
    /// Set only in the constructor, from the key metrics feature flag, and exposed without a
    /// setter, so it stays fixed for the dialog's lifetime.
    /// </summary>
    private readonly ObservableProperty<bool> _isDataOptionKeyMetricsEnabled;
    private readonly ObservableProperty<bool> _isDataOptionKeyMetricsChecked;
    private readonly ObservableProperty<bool> _isDataOptionPressureDataChecked;
    /// <summary>
    /// Unlike the other options this one is not persisted, and its setter does not write to the
    /// settings.
    /// </summary>
    private readonly ObservableProperty<bool> _isGroupKeyMetricsOneFileEnabled;
    private readonly ObservableProperty<bool> _isGroupKeyMetricsOneFileChecked;
    private readonly ObservableProperty<bool> _isFileTypeTsvChecked;
    private readonly ObservableProperty<bool> _isFileTypeXlsxChecked;

    private DelegateCommand? _exportCommand;
    /// <summary>
    /// Take ids handed unchanged to both the recording worker and the TSV exporter.
    /// </summary>
    private readonly int[] _takesId;
    private readonly ITakeStatsModel _takeStatsModel;

    /// <summary>
    /// Raised by ExportCommand; if nothing is subscribed, executing the command does nothing.
    /// </summary>
    public event Action? StartExportAction;

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsExportRecordingChecked
    {
        get => _isExportRecordingChecked.Value;
        set
        {
            // The setting is saved along with the in-memory value, so the next dialog built from
            // these settings opens with the same choice.
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.ExportRecordingChecked, value);
            _isExportRecordingChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsExportRawDataChecked
    {
        get => _isExportRawDataChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.ExportRawDataChecked, value);
            _isExportRawDataChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsRecordingTakeFileChecked
    {
        get => _isRecordingTakeFileChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.RecordingTakeFileChecked, value);
            _isRecordingTakeFileChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsRecordingVideoOnlyChecked
    {
        get => _isRecordingVideoOnlyChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.RecordingVideoOnlyChecked, value);
            _isRecordingVideoOnlyChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsDataOptionRawDataChecked
    {
        get => _isDataOptionRawDataChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.DataOptionRawDataChecked, value);
            _isDataOptionRawDataChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsDataOptionKeyMetricsChecked
    {
        get => _isDataOptionKeyMetricsChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.DataOptionKeyMetricsChecked, value);
            _isDataOptionKeyMetricsChecked.Value = value;
            this.RaisePropertyChanged();
            // Both group properties include the key metrics choice in their getters, so bound
            // controls must re-read them when it changes. For example, unchecking key metrics
            // makes both return false, while their stored values stay as they were.
            this.RaisePropertyChanged(nameof(IsGroupKeyMetricsOneFileEnabled));
            this.RaisePropertyChanged(nameof(IsGroupKeyMetricsOneFileChecked));
        }
    }

    public bool IsDataOptionKeyMetricsEnabled => _isDataOptionKeyMetricsEnabled.Value;

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsDataOptionPressureDataChecked
    {
        get => _isDataOptionPressureDataChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.DataOptionPressureDataChecked, value);
            _isDataOptionPressureDataChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    public bool IsGroupKeyMetricsOneFileEnabled
    {
        // Enabled only when the stored enabled value and the key metrics choice are both true.
        get => _isGroupKeyMetricsOneFileEnabled.Value && _isDataOptionKeyMetricsChecked.Value;
        set
        {
            // Only the in-memory value changes here; nothing is saved to the settings.
            _isGroupKeyMetricsOneFileEnabled.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsGroupKeyMetricsOneFileChecked
    {
        // Effective only when all three stored values are true. With stored true and enabled true,
        // unchecking key metrics makes this false, and checking key metrics again brings it back
        // to true without the user touching it.
        get => _isGroupKeyMetricsOneFileChecked.Value && _isGroupKeyMetricsOneFileEnabled.Value && _isDataOptionKeyMetricsChecked.Value;
        set
        {
            // Saves the user's own choice, not the combined result the getter returns.
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.GroupKeyMetricsOneFileChecked, value);
            _isGroupKeyMetricsOneFileChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsFileTypeTsvChecked
    {
        get => _isFileTypeTsvChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.FileTypeTsvChecked, value);
            _isFileTypeTsvChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public bool IsFileTypeXlsxChecked
    {
        get => _isFileTypeXlsxChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.FileTypeXlsxChecked, value);
            _isFileTypeXlsxChecked.Value = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Product name from the installation info, for display in the dialog.
    /// </summary>
    public string ProductName => ProductInformation.ProductName;

    /// <summary>
    /// Created on first read and reused after that.
    /// </summary>
    public ICommand ExportCommand => _exportCommand ??= new DelegateCommand(TriggerExport);

    public ExportDataDialogVM(int[] takesId, IFeatureFlagsModel featureFlagsModel, IPleaseWaitModel pleaseWaitModel, IUnitOfWork repository, ISettingsModel settingsModel, ITsvDataExporter tsvDataExporter, ITakeStatsModel takeStatsModel)
    {
        ArgumentNullException.ThrowIfNull(pleaseWaitModel);
        ArgumentNullException.ThrowIfNull(repository);
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(tsvDataExporter);
        ArgumentNullException.ThrowIfNull(takeStatsModel);

        _pleaseWaitModel = pleaseWaitModel;
        _repository = repository;
        _settingsModel = settingsModel;
        _tsvDataExporter = tsvDataExporter;
        _takeStatsModel = takeStatsModel;
        _takesId = takesId;

        _isExportRecordingChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.ExportRecordingChecked);
        _isExportRawDataChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.ExportRawDataChecked);
        _isRecordingTakeFileChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.RecordingTakeFileChecked);
        _isRecordingVideoOnlyChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.RecordingVideoOnlyChecked);
        _isDataOptionRawDataChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionRawDataChecked);
        _isDataOptionKeyMetricsEnabled = new ObservableProperty<bool>(featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        // The saved choice is combined with the feature flag. If the setting is true but the flag
        // is false, key metrics start unchecked, and that also keeps them out of the TSV type
        // flags.
        _isDataOptionKeyMetricsChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionKeyMetricsChecked && featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        _isDataOptionPressureDataChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionPressureDataChecked);
        // Starts enabled only when key metrics are both saved as checked and allowed by the flag.
        _isGroupKeyMetricsOneFileEnabled = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionKeyMetricsChecked && featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        _isGroupKeyMetricsOneFileChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.GroupKeyMetricsOneFileChecked && featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        _isFileTypeTsvChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.FileTypeTsvChecked);
        _isFileTypeXlsxChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.FileTypeXlsxChecked);
    }

    private void TriggerExport()
    {
        StartExportAction?.Invoke();
    }

    public async Task HandleExport(string exportPath)
    {
        // Wraps the path for the workers.
        var exportFolderPath = new DirectoryInfo(exportPath);

        // The checked export groups are created and started before anything is awaited, so the recording
        // export and the data export run at the same time.
        List<Task> tasks =
        [
            .. IsExportRecordingChecked ? HandleExportRecording(exportFolderPath) : [],
            .. IsExportRawDataChecked ? HandleExportRawData(exportFolderPath) : []
        ];

        // If neither group is checked the list is empty and this completes at once. If a task
        // fails, the await rethrows its exception.
        await Task.WhenAll(tasks);

        var faultedTasks = tasks.Where(x => x.IsFaulted).ToList();
    }

    private List<Task> HandleExportRecording(DirectoryInfo exportFolderPath)
    {
        // Take files are used when the take-file option is checked; any other state exports video
        // files. The video-only property is not consulted here.
        var exportAs = _isRecordingTakeFileChecked.Value ? DatabaseExportWorker.ExportAs.TakeFiles : DatabaseExportWorker.ExportAs.VideoFiles;
        var typeText = exportAs == DatabaseExportWorker.ExportAs.TakeFiles ? "take file" : "video only";
        var exportRecordingWorker = new DatabaseExportWorker(exportFolderPath, exportAs, _repository, _takesId);
        var progress = new Progress<double>();
        // RunAsync is called as an argument, so the worker is already running when the job is
        // added. The returned task is the please-wait job's, so HandleExport awaits the job and
        // not the worker task directly.
        var pleaseWaitJob = _pleaseWaitModel.Add("Export recording", $"Exporting recording as {typeText}", exportRecordingWorker.RunAsync(), progress);
        return [pleaseWaitJob.Task];
    }

    private List<Task> HandleExportRawData(DirectoryInfo exportFolderPath)
    {
        // Collects the data export tasks into one list so HandleExport can spread them into its
        // own list. At present only the TSV export contributes.
        List<Task> tasks =
        [
            .. HandleExportRawDataAsTsv(exportFolderPath)
        ];

        return tasks;
    }

    private IEnumerable<Task> HandleExportRawDataAsTsv(DirectoryInfo exportFolderPath)
    {
        var tsvDataTypeEnum = GetTsvTypesToExport();
        // One exporter call covers all selected data types. It gets the take ids, the combined
        // type flags and the grouping choice held in its backing field.
        return [_tsvDataExporter.ExportAsync(exportFolderPath, _takesId, tsvDataTypeEnum, _isGroupKeyMetricsOneFileChecked.Value)];
    }

    /// <summary>
    /// Builds the flags value by OR-ing one group per checked data option. With raw data and
    /// pressure checked the result is AllRawData | ClubPresetData. With nothing checked it stays
    /// None, and None is still passed to the exporter.
    /// </summary>
    private TsvDataTypeEnum GetTsvTypesToExport()
    {
        var tsvDataTypeEnum = TsvDataTypeEnum.None;
        if (_isDataOptionRawDataChecked.Value)
        {
            tsvDataTypeEnum |= TsvDataTypeEnum.AllRawData;
        }

        // This field is already false when the feature flag was off at construction, so key
        // metrics cannot be added in that case.
        if (_isDataOptionKeyMetricsChecked.Value)
        {
            tsvDataTypeEnum |= TsvDataTypeEnum.AllKeyMetrics;
        }

        if (_isDataOptionPressureDataChecked.Value)
        {
            tsvDataTypeEnum |= TsvDataTypeEnum.ClubPresetData;
        }

        return tsvDataTypeEnum;
    }
}
