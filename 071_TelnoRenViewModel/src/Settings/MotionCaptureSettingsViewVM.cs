/*
 * Exposes motion-capture settings to a settings screen: getters read a shared settings object and
 * setters write through UpdateAndSaveIfNeeded, while model streams (video source loading, active
 * capture, mocap processing, feature flag) become bindable properties. The chosen execution
 * provider drives NeedsComponentDownload and a localized ExecutionProviderWarning, and for CUDA or
 * TensorRT without installed components the user can start a download. Download tasks report
 * progress through per-task subjects sampled twice a second; completion, failure or cancellation
 * ends the downloading state and re-announces the warning. Cancelling also reverts the provider to
 * the one stored before the last accepted change. Dispose sets a flag first so late task callbacks
 * return early, then disposes subscriptions, property helpers and subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Utils.Extensions;
using MelraLin.Video.ML.Base;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using DynamicData.Binding;
using DynamicData;
using Autofac;
using MelraLin.Utils.Rx;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Dialogs;

namespace TelnoRen.ViewModel.Settings;

using ExecutionProviderWarning = Interfaces.Settings.ExecutionProviderWarning;
using ModelPlatformLoc = Model.Interfaces.Platform.Loc;

public sealed class MotionCaptureSettingsViewVM : ReactiveObject, IMotionCaptureSettingsViewVM, IDisposable
{
    /// <summary>
    /// Backing store for every editable property; getters read it directly, so after a write the
    /// view re-reads the stored value rather than a copy held here.
    /// </summary>
    private readonly MotionCaptureSettings _motionCaptureSettings;
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    private readonly ObservableAsPropertyHelper<bool> _isMotionCaptureAvailableHelper;
    private readonly ObservableAsPropertyHelper<bool> _isLoadingObs;
    private readonly ObservableAsPropertyHelper<bool> _isLongLoadingObs;
    private readonly ObservableAsPropertyHelper<bool> _needsComponentDownloadObs;
    private readonly ObservableAsPropertyHelper<bool> _isDownloadingObs;
    private readonly ObservableAsPropertyHelper<int> _downloadProgressObs;
    private readonly ObservableAsPropertyHelper<string> _downloadProgressTextObs;
    private readonly ObservableAsPropertyHelper<bool> _isCaptureInProgressObs;
    private readonly ObservableAsPropertyHelper<bool> _isMocapProcessingObs;
    private readonly IDownloadableComponentModel _downloadableComponentModel;
    private readonly OnnxRuntimeModel _onnxRuntimeModel;
    /// <summary>
    /// Tasks of the current download, or null when none exists; each new download cancels and
    /// disposes the previous set first, and progress aggregation and the completion check read this
    /// list.
    /// </summary>
    private IList<ITask>? _downloadTasks;
    private readonly ISchedulers _schedulers;
    private bool _isDisposed;
    /// <summary>
    /// These three subjects are the only source for IsDownloading, DownloadProgress and
    /// DownloadProgressText; the downloading subject also feeds NeedsComponentDownload so component
    /// availability is checked again whenever downloading starts or stops.
    /// </summary>
    private readonly BehaviorSubject<bool> _isDownloadingSubject = new(false);
    private readonly BehaviorSubject<int> _downloadProgressSubject = new(0);
    private readonly BehaviorSubject<string> _downloadProgressTextSubject = new(string.Empty);
    /// <summary>
    /// Provider stored just before the last accepted change, restored by CancelDownload; it keeps
    /// one step only, so two changes in a row lose the earlier value.
    /// </summary>
    private ExecutionProviderEnum _previousProvider = ExecutionProviderEnum.DirectML;
    /// <summary>
    /// Collects the property helpers and the per-task progress subscriptions so Dispose releases
    /// them together.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Localized texts cached by UpdateLocalizedStrings so ExecutionProviderWarning does not look
    /// strings up on every read.
    /// </summary>
    private string _downloadRequiredWarning = string.Empty;
    private string _cpuPerformanceWarning = string.Empty;
    private string _directMLInfo = string.Empty;
    private string _tensorRTInfo = string.Empty;
    private string _cudaInfo = string.Empty;

    /// <summary>
    /// Choices offered to the view; the MotionCaptureBatchSize setter does not check the value
    /// against this list.
    /// </summary>
    public int[] MotionCaptureBatchSizes { get; } = [1, 4, 8, 12, 16, 24, 32, 48];
    public PreprocessingStrategyEnum[] PreprocessingStrategies { get; } = Enum.GetValues<PreprocessingStrategyEnum>();
    public PersonDetectModelEnum[] PersonDetectModels { get; } = Enum.GetValues<PersonDetectModelEnum>();
    private readonly string _appDataPath;
    private readonly IMocapPerformanceBenchmarkServiceFactory _benchmarkServiceFactory;

    public MotionCaptureSettingsViewVM(
        ISettingsModel settingsModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IFeatureFlagsModel featureFlagsModel,
        ICaptureModel captureModel,
        IActiveCaptureModel activeCaptureModel,
        IMotionCaptureTakeCaptureModel motionCaptureTakeCaptureModel,
        IDownloadableComponentModel downloadableComponentModel,
        IApplicationPaths applicationPaths,
        ISchedulers schedulers,
        IMocapPerformanceBenchmarkServiceFactory benchmarkServiceFactory)
    {
        _motionCaptureSettings = settingsModel.MotionCaptureSettings;
        _motionCaptureSettingsModel = motionCaptureSettingsModel;
        _downloadableComponentModel = downloadableComponentModel;
        // For download requirement check only - GPU isn't detected yet at Model creation time
        // This check only verifies if downloadable CUDA/TensorRT components exist
        _onnxRuntimeModel = new OnnxRuntimeModel(applicationPaths);
        _schedulers = schedulers;
        _appDataPath = applicationPaths.DataDir.FullName;
        _benchmarkServiceFactory = benchmarkServiceFactory;

        // A command built from a task cannot run again while executing, but
        // StartDownloadComponents returns once tasks are registered, so this only guards the setup
        // phase and not the download itself.
        DownloadComponentsCommand = ReactiveCommand.CreateFromTask(StartDownloadComponents);
        CancelDownloadCommand = ReactiveCommand.Create(CancelDownload);
        OpenPerformanceBenchmarkCommand = ReactiveCommand.Create(OpenBenchmarkDialog);

        // Initialize download status ObservableAsPropertyHelpers
        // This ensures consistency with the WhenAnyValue-based NeedsComponentDownload pattern
        _isDownloadingObs = _isDownloadingSubject
            .ToProperty(this, x => x.IsDownloading)
            .AddTo(_cds);
        _downloadProgressObs = _downloadProgressSubject
            .ToProperty(this, x => x.DownloadProgress)
            .AddTo(_cds);
        _downloadProgressTextObs = _downloadProgressTextSubject
            .ToProperty(this, x => x.DownloadProgressText)
            .AddTo(_cds);

        // The downloading flag is not read inside Select; it only forces re-evaluation. Example:
        // with CUDA selected and components missing this yields true, and when a download ends the
        // subject's false triggers a new availability check that can yield false. DirectML and CPU
        // always yield false.
        _needsComponentDownloadObs = this
            .WhenAnyValue(x => x.ExecutionProvider)
            .CombineLatest(_isDownloadingSubject)
            .ObserveOn(schedulers.UiDispatcher)
            .Select(tuple =>
            {
                var provider = tuple.Item1;
                // Need downloads for CUDA or TensorRT
                if (provider != ExecutionProviderEnum.CUDA && provider != ExecutionProviderEnum.TensorRT)
                    return false;
                return !_onnxRuntimeModel.AreComponentsAvailable(provider);
            })
            .ToProperty(this, x => x.NeedsComponentDownload)
            .AddTo(_cds);

        // Takes the IsLoading stream of each video capture source; ToCollection re-emits the list
        // whenever sources are added or removed, CombineLatest emits once every stream has
        // produced a value, and Switch drops the combination built for the previous list. True if
        // any source is loading.
        _isLoadingObs = captureModel.CaptureSources
            .Connect()
            .Filter(v => v is ICaptureModelSourceVideo)
            .Transform(v => ((ICaptureModelSourceVideo)v).MotionCaptureLiveModel.IsLoading)
            .ToCollection()
            .Select(observables => observables.CombineLatest())
            .Switch()
            .Select(values => values.Any(v => v))
            .ToProperty(this, vm => vm.IsLoading)
            .AddTo(_cds);

        // Same pipeline as IsLoading, over each video source's IsLongLoading stream.
        _isLongLoadingObs = captureModel.CaptureSources
            .Connect()
            .Filter(v => v is ICaptureModelSourceVideo)
            .Transform(v => ((ICaptureModelSourceVideo)v).MotionCaptureLiveModel.IsLongLoading)
            .ToCollection()
            .Select(observables => observables.CombineLatest())
            .Switch()
            .Select(values => values.Any(v => v))
            .ToProperty(this, vm => vm.IsLongLoading)
            .AddTo(_cds);

        // True while LatestActiveCapture holds a job; the ExecutionProvider setter refuses changes
        // while this is true.
        _isCaptureInProgressObs = activeCaptureModel.LatestActiveCapture
            .Select(job => job != null)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.IsCaptureInProgress)
            .AddTo(_cds);

        _isMocapProcessingObs = motionCaptureTakeCaptureModel
            .IsProcessing
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.IsMocapProcessing)
            .AddTo(_cds);

        // Unlike the other helpers it has no ObserveOn and is not added to _cds; Dispose releases
        // it on its own.
        _isMotionCaptureAvailableHelper =
            featureFlagsModel.Analysis
                .IsMotionCaptureEnabled
                .ToProperty(this, m => m.IsMotionCaptureAvailable);

        UpdateLocalizedStrings();
        // Refreshes the cached texts and re-announces the warning whenever the culture changes.
        ModelPlatformLoc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();
    }

    /// <summary>
    /// Re-reads the five strings, then raises a change for ExecutionProviderWarning because its
    /// text is built from these cached values.
    /// </summary>
    private void UpdateLocalizedStrings()
    {
        _downloadRequiredWarning = ModelPlatformLoc.Service.GetString("MoCap.Warning.DownloadRequired");
        _cpuPerformanceWarning = ModelPlatformLoc.Service.GetString("MoCap.Warning.CPUPerformance");
        _directMLInfo = ModelPlatformLoc.Service.GetString("MoCap.Info.DirectML");
        _tensorRTInfo = ModelPlatformLoc.Service.GetString("MoCap.Info.TensorRT");
        _cudaInfo = ModelPlatformLoc.Service.GetString("MoCap.Info.CUDA");
        this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
    }

    public bool IsLoading => _isLoadingObs.Value;
    public bool IsLongLoading => _isLongLoadingObs.Value;
    public bool IsCaptureInProgress => _isCaptureInProgressObs.Value;
    public bool IsMocapProcessing => _isMocapProcessingObs.Value;
    public bool NeedsComponentDownload => _needsComponentDownloadObs.Value;
    public IReactiveCommand DownloadComponentsCommand { get; }

    public IReactiveCommand CancelDownloadCommand { get; }

    public IReactiveCommand OpenPerformanceBenchmarkCommand { get; }

    public event EventHandler<IMocapPerformanceBenchmarkDialogVM>? OpenPerformanceBenchmarkDialog;

    public bool IsDownloading => _isDownloadingObs.Value;
    public int DownloadProgress => _downloadProgressObs.Value;
    public string DownloadProgressText => _downloadProgressTextObs.Value;

    public bool IsMotionCaptureAvailable => _isMotionCaptureAvailableHelper.Value;

    /// <summary>
    /// Setter writes through UpdateAndSaveIfNeeded and then raises PropertyChanged for this
    /// property.
    /// </summary>
    public int MotionCaptureBatchSize
    {
        get => _motionCaptureSettings.BatchSize;
        set
        {
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.BatchSize, value);
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// While a capture runs, the setter only raises PropertyChanged so a bound control that already
    /// shows the new choice re-reads the unchanged stored provider. Otherwise the old value is kept
    /// for CancelDownload before writing, and the warning is re-announced; NeedsComponentDownload
    /// follows through WhenAnyValue.
    /// </summary>
    public ExecutionProviderEnum ExecutionProvider
    {
        get => _motionCaptureSettings.ExecutionProvider;
        set
        {
            if (IsCaptureInProgress)
            {
                Log.VM.Warn("Cannot change execution provider while capture is in progress");
                this.RaisePropertyChanged();
                return;
            }

            _previousProvider = _motionCaptureSettings.ExecutionProvider;
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.ExecutionProvider, value);
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
        }
    }

    /// <summary>
    /// Every enum value except CPU, rebuilt on each read; a stored CPU value still gets its own
    /// warning text below.
    /// </summary>
    public ExecutionProviderEnum[] ExecutionProviders
    {
        get
        {
            return Enum.GetValues<ExecutionProviderEnum>().Except([ExecutionProviderEnum.CPU])
                .ToArray();
        }
    }

    /// <summary>
    /// The availability check comes first, so a provider with missing components shows the download
    /// text with true as second argument whatever the provider. Example: TensorRT before install
    /// gives the download text; after install it gives the TensorRT info with false.
    /// </summary>
    public ExecutionProviderWarning ExecutionProviderWarning
    {
        get
        {
            if (!_onnxRuntimeModel.AreComponentsAvailable(ExecutionProvider))
            {
                return new ExecutionProviderWarning(_downloadRequiredWarning, true);
            }

            return ExecutionProvider switch
            {
                ExecutionProviderEnum.CPU => new ExecutionProviderWarning(_cpuPerformanceWarning, true),
                ExecutionProviderEnum.DirectML => new ExecutionProviderWarning(_directMLInfo, false),
                ExecutionProviderEnum.TensorRT => new ExecutionProviderWarning(_tensorRTInfo, false),
                ExecutionProviderEnum.CUDA => new ExecutionProviderWarning(_cudaInfo, false),
                _ => new ExecutionProviderWarning(string.Empty, false)
            };
        }
    }

    public bool TensorRTUseFP16
    {
        get => _motionCaptureSettings.TensorRTUseFP16;
        set
        {
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.TensorRTUseFP16, value);
            this.RaisePropertyChanged();
        }
    }

    public PreprocessingStrategyEnum PreprocessingStrategy
    {
        get => _motionCaptureSettings.PreprocessingStrategy;
        set
        {
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.PreprocessingStrategy, value);
            this.RaisePropertyChanged();
        }
    }

    public PersonDetectModelEnum PersonDetectModel
    {
        get => _motionCaptureSettings.PersonDetectModel;
        set
        {
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.PersonDetectModel, value);
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Builds the dialog view model from the data path, GPU name, current provider and selectable
    /// providers, plus a delegate that creates a fresh benchmark service per run for the chosen
    /// provider and disposes it once the awaited run returns. With no event listener nothing is
    /// shown.
    /// </summary>
    private void OpenBenchmarkDialog()
    {
        var gpuName = GetPrimaryGpuName();

        var dialogVM = new MocapPerformanceBenchmarkDialogVM(
            _appDataPath,
            gpuName,
            ExecutionProvider,
            ExecutionProviders,
            async (ep, batchSize, strategyName, skipD2DCopy, ct) =>
            {
                using var benchmarkService = _benchmarkServiceFactory.Create(ep);
                return await benchmarkService.RunBenchmarkAsync(batchSize, strategyName, skipD2DCopy, ct: ct);
            },
            _schedulers);

        OpenPerformanceBenchmarkDialog?.Invoke(this, dialogVM);
    }

    /// <summary>
    /// Asks DXGI for adapter index 0; its description is a fixed-length text padded with NUL
    /// characters, hence the trim. Any exception is logged at debug level and a fallback name is
    /// returned.
    /// </summary>
    private static string GetPrimaryGpuName()
    {
        try
        {
            using var factory = new SharpDX.DXGI.Factory1();
            using var adapter = factory.GetAdapter1(0);
            return adapter.Description1.Description.TrimEnd('\0');
        }
        catch (Exception ex)
        {
            Log.VM.Debug(ex, "Failed to get GPU name via DXGI");
            return "Unknown GPU";
        }
    }

    /// <summary>
    /// Marks downloading at 0, cancels and disposes earlier tasks, asks the model for tasks for the
    /// current provider, then attaches handlers; progress after that arrives only through task
    /// events. A null or empty list ends the state at once, and any exception ends it with a
    /// failure text.
    /// </summary>
    private async Task StartDownloadComponents()
    {
        try
        {
            // Reset progress (observable helpers auto-update UI via WhenAnyValue pattern)
            UpdateDownloadStatus(true, 0, "Preparing download...");

            await CleanupDownloadTasks();

            // Create downloadable component tasks from the model
            _downloadTasks = await _downloadableComponentModel.DownloadComponentsAsync(ExecutionProvider);

            if (_downloadTasks == null || _downloadTasks.Count == 0)
            {
                // No downloads needed (e.g., native runtimes already installed)
                Log.Model.Info("No download tasks were created.");
                FinishDownload("No components to download");
                return;
            }

            // Register event handlers for each task
            foreach (var task in _downloadTasks)
            {
                RegisterTaskEvents(task);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to start component download");
            FinishDownload("Failed to start download");
        }
    }

    /// <summary>
    /// After disposal the subjects may be disposed, so updates stop here. The downloading flag is
    /// pushed only when it differs, while progress and text are pushed on every call.
    /// </summary>
    private void UpdateDownloadStatus(bool isDownloading, int progress, string statusText)
    {
        if (_isDisposed)
            return;
        // Update subjects - observable helpers will automatically update properties and notify UI
        // Avoid redundant updates if value hasn't changed (prevents extra notifications)
        if (_isDownloadingSubject.Value != isDownloading)
            _isDownloadingSubject.OnNext(isDownloading);
        _downloadProgressSubject.OnNext(progress);
        _downloadProgressTextSubject.OnNext(statusText);
    }

    /// <summary>
    /// Pushes the text, then false; progress keeps its last value. The warning is re-announced
    /// because component availability may have changed.
    /// </summary>
    private void FinishDownload(string message)
    {
        if (_isDisposed)
            return;
        // Update subjects - observable helpers will automatically update properties
        // Set directly to false since we're explicitly finishing the download
        _downloadProgressTextSubject.OnNext(message);
        _isDownloadingSubject.OnNext(false);

        UpdateExecutionProviderWarning();
    }

    private void UpdateExecutionProviderWarning()
    {
        this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
    }

    /// <summary>
    /// Each task gets its own subject sampled every 500 ms, delivering the latest value in each
    /// window on the UI dispatcher. Samples are dropped when no tasks exist or downloading has
    /// ended, so a late sample cannot revive the state. With several tasks the average of all
    /// tasks' Progress is shown instead of the sampled value: tasks at 40 and 80 give 60.
    /// </summary>
    private void RegisterTaskEvents(ITask task)
    {
        // Throttle progress updates to prevent theme reload cascade
        var progressSubject = new Subject<int>();

        // Subscribe to throttled progress updates
        var throttledSubscription = progressSubject
            .Sample(TimeSpan.FromMilliseconds(500))  // Hard cap at 2 updates/sec
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(p =>
            {
                if (_downloadTasks == null || _downloadTasks.Count == 0 || !_isDownloadingSubject.Value)
                    return;

                var aggregateProgress = _downloadTasks.Count > 1
                    ? (int)_downloadTasks.Average(t => t.Progress)
                    : p;

                UpdateDownloadStatus(
                    true,
                    aggregateProgress,
                    ModelPlatformLoc.Service.GetFormattedString("Settings.MotionCapture.DownloadingComponents", aggregateProgress));
            });

        // The sampling subscription lives in _cds, so it is released only by Dispose and not when
        // tasks are cleaned up.
        _cds.Add(throttledSubscription);

        // Forward task progress to throttle subject
        task.ProgressChanged += p => progressSubject.OnNext(p);

        // Complete/fail/cancel handlers (no throttling - these are critical events)
        task.TaskCompleted += OnTaskCompleted;
        // Failure and cancellation bypass sampling and end the download state directly.
        task.TaskFailed += OnTaskFailed;
        task.TaskCancelled += OnTaskCancelled;
    }

    /// <summary>
    /// Runs for each finished task but acts only when every task reports Progress of at least 100,
    /// so with several tasks the last one to finish triggers it. Runtime settings are refreshed
    /// only when IsDownloading then reads false.
    /// </summary>
    private void OnTaskCompleted(ITask task, string result)
    {
        if (_downloadTasks == null || !_downloadTasks.All(t => t.Progress >= 100))
            return;

        UpdateDownloadStatus(false, 100, "Download completed");
        UpdateExecutionProviderWarning();

        // Re-check runtime settings now that downloads are complete
        if (!IsDownloading)
            _motionCaptureSettingsModel.RefreshRuntimeSettings();
    }

    /// <summary>
    /// One failing task ends the downloading state for all; the other tasks are not cancelled here.
    /// </summary>
    private void OnTaskFailed(ITask task, string message, string details)
    {
        FinishDownload($"Download failed: {message}");
    }

    /// <summary>
    /// Any single cancelled task ends the downloading state with a cancellation text.
    /// </summary>
    private void OnTaskCancelled(ITask task)
    {
        FinishDownload("Download cancelled");
    }

    /// <summary>
    /// Cleanup is started without awaiting, while downloading is set false at once; the provider is
    /// then reverted and saved, and both properties are announced so the view shows the restored
    /// choice. Progress and text keep their last values.
    /// </summary>
    private void CancelDownload()
    {
        CleanupDownloadTasks().ForgetAsync(e => Log.VM.Error(e, "Failed to cancel component download"));

        _isDownloadingSubject.OnNext(false);

        // Revert to previous provider
        _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.ExecutionProvider, _previousProvider);
        this.RaisePropertyChanged(nameof(ExecutionProvider));
        this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
    }

    /// <summary>
    /// Handlers stay attached while CancelAsync is awaited, so a TaskCancelled raised during it
    /// still reaches OnTaskCancelled; each task is then detached and disposed, and the list is
    /// cleared last.
    /// </summary>
    private async Task CleanupDownloadTasks()
    {
        if (_downloadTasks == null)
            return;

        foreach (var task in _downloadTasks)
        {
            await task.CancelAsync();
            task.TaskCompleted -= OnTaskCompleted;
            task.TaskFailed -= OnTaskFailed;
            task.TaskCancelled -= OnTaskCancelled;
            task.Dispose();
        }

        _downloadTasks = null;
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        // Task cleanup runs without being awaited, so cancellation callbacks can arrive after the
        // subjects below have been disposed; the flag set above makes them return early.
        CleanupDownloadTasks().ForgetAsync(e => Log.VM.Error(e, "Failed to cancel component download"));

        // _cds also holds the three download helpers, NeedsComponentDownload and the per-task
        // sampling subscriptions, so they are released here before the subjects that feed them.
        _cds.Dispose();
        _isLoadingObs.Dispose();
        _isLongLoadingObs.Dispose();
        _isCaptureInProgressObs.Dispose();
        _isMocapProcessingObs.Dispose();
        _isMotionCaptureAvailableHelper.Dispose();
        _needsComponentDownloadObs.Dispose();

        _isDownloadingSubject.Dispose();
        _downloadProgressSubject.Dispose();
        _downloadProgressTextSubject.Dispose();
        _onnxRuntimeModel.Dispose();

        _isDownloadingObs.Dispose();
        _downloadProgressObs.Dispose();
        _downloadProgressTextObs.Dispose();
    }
}
