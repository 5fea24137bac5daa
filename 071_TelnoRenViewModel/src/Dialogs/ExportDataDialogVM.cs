/*
 * Backs an export dialog in which each check box mirrors a persisted export setting, and then runs
 * the export the user chose. Every setter writes the setting, then updates its in-memory
 * observable, then raises a change notification. The key-metrics options also depend on a feature
 * flag that is read once, in the constructor. ExportCommand only raises StartExportAction.
 * HandleExport receives a folder path and runs the recording export first and the TSV data export
 * second, each only if its box is checked.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.Model.Interfaces.Platform.Loc;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class ExportDataDialogVM : ViewModelDialogBase, IExportDataDialogVM
{
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISettingsModel _settingsModel;
    private readonly ITsvDataExporter _tsvDataExporter;
    /// <summary>
    /// These observables are the live dialog state. Settings are read only in the constructor, and
    /// after that these fields are the values the export methods read.
    /// </summary>
    private readonly ObservableProperty<bool> _isExportRecordingChecked;
    private readonly ObservableProperty<bool> _isExportRawDataChecked;
    private readonly ObservableProperty<bool> _isRecordingTakeFileChecked;
    private readonly ObservableProperty<bool> _isRecordingVideoOnlyChecked;
    private readonly ObservableProperty<bool> _isDataOptionRawDataChecked;
    private readonly ObservableProperty<bool> _isDataOptionKeyMetricsEnabled;
    private readonly ObservableProperty<bool> _isDataOptionKeyMetricsChecked;
    private readonly ObservableProperty<bool> _isDataOptionPressureDataChecked;
    private readonly ObservableProperty<bool> _isGroupKeyMetricsOneFileEnabled;
    private readonly ObservableProperty<bool> _isGroupKeyMetricsOneFileChecked;
    private readonly ObservableProperty<bool> _isFileTypeTsvChecked;
    private readonly ObservableProperty<bool> _isFileTypeXlsxChecked;
    /// <summary>
    /// Starts false. It drives ExportCommand's can-execute and is checked again inside
    /// TriggerExport.
    /// </summary>
    private readonly BehaviorSubject<bool> _isExporting = new(false);
    private ReactiveCommand<Unit, Unit> _exportCommand;
    /// <summary>
    /// The take ids are passed unchanged to both the recording worker and the TSV exporter.
    /// </summary>
    private readonly int[] _takesId;
    private readonly ITakeStatsModel _takeStatsModel;
    private readonly IApplicationModel _applicationModel;

    public bool IsExportRecordingChecked
    {
        get => _isExportRecordingChecked.Value;
        set
        {
            // The persisted setting is written first, then the backing field, then the
            // notification; every persisted setter below follows this order.
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.ExportRecordingChecked, value);
            _isExportRecordingChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsExportRawDataChecked
    {
        get => _isExportRawDataChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.ExportRawDataChecked, value);
            _isExportRawDataChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsRecordingTakeFileChecked
    {
        get => _isRecordingTakeFileChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.RecordingTakeFileChecked, value);
            _isRecordingTakeFileChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsRecordingVideoOnlyChecked
    {
        get => _isRecordingVideoOnlyChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.RecordingVideoOnlyChecked, value);
            _isRecordingVideoOnlyChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsDataOptionRawDataChecked
    {
        get => _isDataOptionRawDataChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.DataOptionRawDataChecked, value);
            _isDataOptionRawDataChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsDataOptionKeyMetricsChecked
    {
        get => _isDataOptionKeyMetricsChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.DataOptionKeyMetricsChecked, value);
            _isDataOptionKeyMetricsChecked.Value = value;
            RaisePropertyChanged();
            // Both group properties' getters read the key-metrics field, so bindings must be told
            // to re-read them whenever it changes.
            RaisePropertyChanged(nameof(IsGroupKeyMetricsOneFileEnabled));
            RaisePropertyChanged(nameof(IsGroupKeyMetricsOneFileChecked));
        }
    }

    /// <summary>
    /// Read-only, and fixed at construction from the feature flag.
    /// </summary>
    public bool IsDataOptionKeyMetricsEnabled => _isDataOptionKeyMetricsEnabled.Value;

    public bool IsDataOptionPressureDataChecked
    {
        get => _isDataOptionPressureDataChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.DataOptionPressureDataChecked, value);
            _isDataOptionPressureDataChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsGroupKeyMetricsOneFileEnabled
    {
        // The getter also requires key metrics to be checked. For example, a stored enabled value
        // of true with key metrics unchecked reads as false.
        get => _isGroupKeyMetricsOneFileEnabled.Value && _isDataOptionKeyMetricsChecked.Value;
        set
        {
            // Unlike the other setters, this one does not persist anything to settings.
            _isGroupKeyMetricsOneFileEnabled.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsGroupKeyMetricsOneFileChecked
    {
        // All three values must be true. A saved "one file" choice reads as false while key
        // metrics is unchecked, and it reads as true again once key metrics is rechecked.
        get => _isGroupKeyMetricsOneFileChecked.Value && _isGroupKeyMetricsOneFileEnabled.Value && _isDataOptionKeyMetricsChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.GroupKeyMetricsOneFileChecked, value);
            _isGroupKeyMetricsOneFileChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsFileTypeTsvChecked
    {
        get => _isFileTypeTsvChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.FileTypeTsvChecked, value);
            _isFileTypeTsvChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    public bool IsFileTypeXlsxChecked
    {
        get => _isFileTypeXlsxChecked.Value;
        set
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ExportData.FileTypeXlsxChecked, value);
            _isFileTypeXlsxChecked.Value = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Raised only by TriggerExport. This view model never opens a folder picker or calls
    /// HandleExport itself.
    /// </summary>
    public event Action StartExportAction;

    public string ProductName => ProductInformation.ProductName;

    /// <summary>
    /// Created lazily on first access. It can execute only while _isExporting is false.
    /// </summary>
    public ICommand ExportCommand => _exportCommand ??=
        ReactiveCommand.Create(TriggerExport, _isExporting.Select(exporting => !exporting));

    public ExportDataDialogVM(int[] takesId, IFeatureFlagsModel featureFlagsModel, IPleaseWaitModel pleaseWaitModel, IUnitOfWork unitOfWork, ISettingsModel settingsModel,
        ITsvDataExporter tsvDataExporter, ITakeStatsModel takeStatsModel, IApplicationModel applicationModel)
    {
        ArgumentNullException.ThrowIfNull(pleaseWaitModel);
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(tsvDataExporter);
        ArgumentNullException.ThrowIfNull(takeStatsModel);
        ArgumentNullException.ThrowIfNull(applicationModel);

        _pleaseWaitModel = pleaseWaitModel;
        _unitOfWork = unitOfWork;
        _settingsModel = settingsModel;
        _tsvDataExporter = tsvDataExporter;
        _takeStatsModel = takeStatsModel;
        _applicationModel = applicationModel;
        _takesId = takesId;
        _isExportRecordingChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.ExportRecordingChecked);
        _isExportRawDataChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.ExportRawDataChecked);
        _isRecordingTakeFileChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.RecordingTakeFileChecked);
        _isRecordingVideoOnlyChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.RecordingVideoOnlyChecked);
        _isDataOptionRawDataChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionRawDataChecked);
        _isDataOptionKeyMetricsEnabled = new ObservableProperty<bool>(featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        // The key-metrics values are ANDed with the flag, so with the flag off they start false
        // even if the saved setting is true.
        _isDataOptionKeyMetricsChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionKeyMetricsChecked && featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        _isDataOptionPressureDataChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionPressureDataChecked);
        _isGroupKeyMetricsOneFileEnabled = new ObservableProperty<bool>(_settingsModel.General.ExportData.DataOptionKeyMetricsChecked && featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        _isGroupKeyMetricsOneFileChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.GroupKeyMetricsOneFileChecked && featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value);
        _isFileTypeTsvChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.FileTypeTsvChecked);
        _isFileTypeXlsxChecked = new ObservableProperty<bool>(_settingsModel.General.ExportData.FileTypeXlsxChecked);
    }

    void TriggerExport()
    {
        // A second guard next to the command's can-execute. If _isExporting is true, the request
        // is only logged.
        if (_isExporting.Value)
        {
            Log.VM.Info("Export is already running; ignoring the second export request.");
            return;
        }

        // If no handler is attached, nothing happens.
        StartExportAction?.Invoke();
    }

    public async Task HandleExport(string exportPath)
    {
        var exportFolderPath = new DirectoryInfo(exportPath);
        // The token source lives only for this call and is disposed when HandleExport returns. Its
        // token reaches both export paths.
        using var appExitCts = new CancellationTokenSource();
        var appExiting = appExitCts.Token;

        try
        {
            // The recording export finishes before the raw-data export starts, and an exception in
            // the first one skips the second.
            if (IsExportRecordingChecked)
            {
                await HandleExportRecordingAsync(exportFolderPath, appExiting);
            }

            if (IsExportRawDataChecked)
            {
                await HandleExportRawDataAsTsv(exportFolderPath, appExiting);
            }
        }
        catch (OperationCanceledException oce) when (appExiting.IsCancellationRequested)
        {
            // Cancellation is swallowed only when this method's own token was cancelled. Any other
            // OperationCanceledException, including the one thrown by HandleExportRecordingAsync
            // when the worker did not complete, goes to the general catch instead.
            Log.VM.Info($"Export '{exportFolderPath}' cancelled: {oce.Message}");
        }
        catch (Exception e)
        {
            Log.VM.Exception(e, $"Export '{exportFolderPath}' failed");
            // The bare throw keeps the original stack trace, so the caller still sees the failure
            // after it has been logged.
            throw;
        }
    }

    private async Task HandleExportRecordingAsync(DirectoryInfo exportFolderPath, CancellationToken appExiting)
    {
        // The take-file box alone decides the format: if it is unchecked, the export is video
        // only, whatever IsRecordingVideoOnlyChecked holds. The format name is used only in the
        // status text.
        var format = _isRecordingTakeFileChecked.Value ? DatabaseExportWorker.ExportAs.TakeFileAsMicrosoftFormat : DatabaseExportWorker.ExportAs.VideoOnlyForQuickTime;
        var formatName = format == DatabaseExportWorker.ExportAs.TakeFileAsMicrosoftFormat ? "take file" : "video only";

        var databaseExportManager = new DatabaseExportWorker(exportFolderPath,
            format,
            _unitOfWork,
            _takesId);

        // The worker reports its outcome through events rather than through the task. These locals
        // capture that outcome and are inspected after the await.
        Exception failure = null;
        var completed = false;
        databaseExportManager.Failed += e => failure = e;
        databaseExportManager.Completed += (a, b) => completed = true;
        // While this registration exists, cancelling the token calls the worker's Cancel.
        // Disposing it after the await stops later cancellations from reaching a finished worker.
        await using (var recordingCancellation = appExiting.Register(databaseExportManager.Cancel))
        {
            var exportTask = databaseExportManager.RunAsync();
            // The running task is handed to the please-wait model under a fixed title and a
            // localized status line that includes the format name.
            _pleaseWaitModel.Add("Export recording",
                Service.GetFormattedString("Export.Status.ExportingAs", formatName),
                exportTask,
                new Progress<double>(),
                null);
            await exportTask;
        }

        if (failure != null)
        {
            // Rethrows the worker's own exception with its original stack trace, instead of
            // wrapping it.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(failure);
        }

        // Neither Failed nor Completed was raised, so the run is treated as cancelled.
        if (!completed)
        {
            throw new OperationCanceledException("The recording export was cancelled.");
        }
    }

    private Task HandleExportRawDataAsTsv(DirectoryInfo exportFolderPath, CancellationToken appExiting)
    {
        var tsvTypes = GetTsvTypesToExport();

        // The grouping choice is read from the raw field rather than the combined getter. The
        // remaining boolean arguments are fixed.
        return _tsvDataExporter.ExportAsync(
            exportFolderPath,
            _takesId,
            tsvTypes,
            _isGroupKeyMetricsOneFileChecked.Value,
            true,
            true,
            false,
            appExiting);
    }

    /// <summary>
    /// Combines one flag per checked data option. For example, raw data plus pressure gives All |
    /// PressureData. With nothing checked, it returns None.
    /// </summary>
    private TsvDataTypeEnum GetTsvTypesToExport()
    {
        var tsvTypes = TsvDataTypeEnum.None;
        
        if (_isDataOptionRawDataChecked.Value)
        {
            tsvTypes |= TsvDataTypeEnum.All;
        }
        
        if (_isDataOptionKeyMetricsChecked.Value)
        {
            tsvTypes |= TsvDataTypeEnum.KeyMetricsOnly;
        }
        
        if (_isDataOptionPressureDataChecked.Value)
        {
            tsvTypes |= TsvDataTypeEnum.PressureData;
        }
        
        return tsvTypes;
    }
    
}
