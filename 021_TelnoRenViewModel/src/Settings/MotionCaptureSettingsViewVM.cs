/*
 * Exposes the motion capture settings as bindable ReactiveUI properties, and runs the optional
 * component download that the CUDA and TensorRT execution providers can need. The editable
 * settings read from and write through the shared settings object, then raise change
 * notifications. The read-only flags come from observable streams: capture sources, the active
 * capture, mocap processing and a feature flag. The download command cancels any earlier tasks,
 * gets new tasks from the downloadable-component model and hooks their progress and completion
 * events. It publishes download state through three BehaviorSubjects that back the IsDownloading,
 * DownloadProgress and DownloadProgressText properties. Cancelling restores the provider that was
 * selected before the last change, and a disposed flag stops status updates after teardown.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using MotionCatalyst.Settings.Program;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Content;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.FeatureFlags;

namespace TelnoRen.ViewModel.Settings;

public sealed class MotionCaptureSettingsViewVM : ReactiveObject, IMotionCaptureSettingsViewVM, IDisposable
{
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
    /// <summary>
    /// Used only to check whether a provider's extra components are present; this class creates it
    /// and disposes it.
    /// </summary>
    private readonly OnnxRuntimeModel _onnxRuntimeModel;
    /// <summary>
    /// The current download state lives in these subjects, so the bound properties have a value
    /// (false, 0, empty text) before any download starts.
    /// </summary>
    private readonly BehaviorSubject<bool> _isDownloadingSubject = new BehaviorSubject<bool>(false);
    private readonly BehaviorSubject<int> _downloadProgressSubject = new BehaviorSubject<int>(0);
    private readonly BehaviorSubject<string> _downloadProgressTextSubject = new BehaviorSubject<string>(string.Empty);
    /// <summary>
    /// Holds the tasks of the current download, or null when there is none; the progress handler
    /// and OnTaskCompleted read it to compute overall progress.
    /// </summary>
    private System.Collections.Generic.IList<ITask> _downloadTasks;
    /// <summary>
    /// Collects property helpers and the per-task progress subscriptions so that Dispose can
    /// release them together.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    private readonly ISchedulers _schedulers;
    /// <summary>
    /// Recorded before each accepted ExecutionProvider change and written back by CancelDownload;
    /// if nothing changed yet, cancel restores DirectML.
    /// </summary>
    private ExecutionProviderEnum _previousProvider = ExecutionProviderEnum.DirectML;
    private bool _isDisposed;

    public MotionCaptureSettingsViewVM(
        ISettingsModel settingsModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IFeatureFlagsModel featureFlagsModel,
        ICaptureModel captureModel,
        IActiveCaptureModel activeCaptureModel,
        IMotionCaptureTakeCaptureModel motionCaptureTakeCaptureModel,
        IDownloadableComponentModel downloadableComponentModel,
        IApplicationPaths applicationPaths,
        ISchedulers schedulers)
    {
        _motionCaptureSettings = settingsModel.MotionCaptureSettings;
        _motionCaptureSettingsModel = motionCaptureSettingsModel;
        _downloadableComponentModel = downloadableComponentModel;
        _onnxRuntimeModel = new OnnxRuntimeModel(applicationPaths, false);
        _schedulers = schedulers;
        DownloadComponentsCommand = ReactiveCommand.CreateFromTask(StartDownloadComponents);
        CancelDownloadCommand = ReactiveCommand.Create(CancelDownload);
        _isDownloadingObs = _isDownloadingSubject.ToProperty(this, x => x.IsDownloading).AddTo(_cds);
        _downloadProgressObs = _downloadProgressSubject.ToProperty(this, x => x.DownloadProgress).AddTo(_cds);
        _downloadProgressTextObs = _downloadProgressTextSubject.ToProperty(this, x => x.DownloadProgressText).AddTo(_cds);
        // Recomputed when the provider changes and when the downloading flag changes, so
        // availability is checked again as soon as a download ends.
        _needsComponentDownloadObs = this.WhenAnyValue(
                x => x.ExecutionProvider)
            .CombineLatest(_isDownloadingSubject)
            .ObserveOn(schedulers.UiDispatcher)
            .Select(tuple =>
            {
                var executionProvider = tuple.Item1;
                // Only CUDA and TensorRT can need extra files; for example, TensorRT with
                // components missing gives true, and DirectML always gives false.
                if (executionProvider == ExecutionProviderEnum.CUDA ||
                    executionProvider == ExecutionProviderEnum.TensorRT)
                {
                    var allAvailable = _onnxRuntimeModel.AreComponentsAvailable(executionProvider);
                    return !allAvailable;
                }
                return false;
            })
            .ToProperty(this, x => x.NeedsComponentDownload)
            .AddTo(_cds);

        // Combines the IsLoading stream of every video capture source into one flag that is true
        // while any of them is loading. ToCollection yields the current list of streams, and
        // CombineLatest emits arrays of their latest values once each has produced one. Switch
        // drops the old combination whenever sources are added or removed.
        _isLoadingObs = captureModel.CaptureSources
            .Connect()
            .Filter(v => v is ICaptureModelSourceVideo)
            .Transform(v =>
                ((ICaptureModelSourceVideo) v).MotionCaptureLiveModel.IsLoading)
            .ToCollection()
            .Select(observables => observables.CombineLatest())
            .Switch()
            .Select(values => values.Any(v => v))
            .ToProperty(this, vm => vm.IsLoading)
            .AddTo(_cds);

        // Same pipeline as IsLoading, but over each source's IsLongLoading stream.
        _isLongLoadingObs = captureModel.CaptureSources
            .Connect()
            .Filter(v => v is ICaptureModelSourceVideo)
            .Transform(v => ((ICaptureModelSourceVideo) v).MotionCaptureLiveModel.IsLongLoading)
            .ToCollection()
            .Select(observables => observables.CombineLatest())
            .Switch()
            .Select(values => values.Any(v => v))
            .ToProperty(this, vm => vm.IsLongLoading)
            .AddTo(_cds);

        // A capture counts as in progress while the latest active capture is non-null; the
        // ExecutionProvider setter relies on this flag.
        _isCaptureInProgressObs = activeCaptureModel.LatestActiveCapture
            .Select(job => job != null)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.IsCaptureInProgress)
            .AddTo(_cds);

        _isMocapProcessingObs = motionCaptureTakeCaptureModel.IsProcessing
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.IsMocapProcessing)
            .AddTo(_cds);

        // Unlike the other helpers, this one is not added to _cds; Dispose releases it directly.
        _isMotionCaptureAvailableHelper = featureFlagsModel.Analysis.IsMotionCaptureEnabled
            .ToProperty(this, m => m.IsMotionCaptureAvailable);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Public API property. Use non-plural name for binding scenarios.")]
    public int[] MotionCaptureBatchSizes { get; } = { 1, 4, 8, 12, 16, 24, 32, 48 };
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Public API property. Use non-plural name for binding scenarios.")]
    public PersonDetectModelEnum[] PersonDetectModels { get; } = Enum.GetValues<PersonDetectModelEnum>();
    public bool IsLoading => _isLoadingObs.Value;
    public bool IsLongLoading => _isLongLoadingObs.Value;
    public bool IsCaptureInProgress => _isCaptureInProgressObs.Value;
    public bool IsMocapProcessing => _isMocapProcessingObs.Value;
    public bool NeedsComponentDownload => _needsComponentDownloadObs.Value;
    public IReactiveCommand DownloadComponentsCommand { get; }
    public IReactiveCommand CancelDownloadCommand { get; }
    public bool IsDownloading => _isDownloadingObs.Value;
    public int DownloadProgress => _downloadProgressObs.Value;
    public string DownloadProgressText => _downloadProgressTextObs.Value;
    public bool IsMotionCaptureAvailable => _isMotionCaptureAvailableHelper.Value;

    /// <summary>
    /// The getter reads the stored value; the setter saves through UpdateAndSaveIfNeeded and then
    /// notifies bindings.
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

    public ExecutionProviderEnum ExecutionProvider
    {
        get => _motionCaptureSettings.ExecutionProvider;
        set
        {
            // Rejects the change while a capture runs. Raising PropertyChanged without storing
            // anything makes bound controls read the old value again, which reverts the UI
            // selection.
            if (IsCaptureInProgress)
            {
                Log.VM.Warn("Cannot change execution provider while capture is in progress");
                this.RaisePropertyChanged();
                return;
            }

            // Remembered before the update so that CancelDownload can return to it. The warning is
            // raised too because its text depends on the provider.
            _previousProvider = _motionCaptureSettings.ExecutionProvider;
            _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.ExecutionProvider, value);
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
        }
    }

    /// <summary>
    /// Lists every provider except CPU for selection.
    /// </summary>
    public ExecutionProviderEnum[] ExecutionProviders => Enum.GetValues<ExecutionProviderEnum>().Except(new[] { ExecutionProviderEnum.CPU }).ToArray();

    public ExecutionProviderWarning ExecutionProviderWarning
    {
        get
        {
            // Component availability is checked first for every provider, so a missing-files
            // prompt overrides the provider text. For example, CUDA with files missing returns the
            // download prompt with NeedAction true, and CUDA with files present returns the CUDA
            // note with NeedAction false.
            var needsComponentDownload = !_onnxRuntimeModel.AreComponentsAvailable(ExecutionProvider);
            if (needsComponentDownload)
            {
                return new ExecutionProviderWarning(
                    Message: "You have selected an executor provider that requires additional files to be downloaded. Would you like to proceed with the download?",
                    NeedAction: true
                );
            }

            switch (ExecutionProvider)
            {
                case ExecutionProviderEnum.CPU:
                    return new ExecutionProviderWarning(
                        Message: "CPU execution should not be used due to very low performance. Live motion capture will be very laggy and capture will take a very long time.",
                        NeedAction: true
                    );
                case ExecutionProviderEnum.DirectML:
                    return new ExecutionProviderWarning(
                        Message: "DirectML provides good compatibility across different GPU hardware, but not the best performance.",
                        NeedAction: false
                    );
                case ExecutionProviderEnum.TensorRT:
                    return new ExecutionProviderWarning(
                        Message: "TensorRT provides the best performance, but requires an NVIDIA GPU and installing optional components.\nThe first time it is used it will take a long time to load.",
                        NeedAction: false
                    );
                case ExecutionProviderEnum.CUDA:
                    return new ExecutionProviderWarning(
                        Message: "CUDA provides better performance than DirectML, but requires an NVIDIA GPU and installing optional components.",
                        NeedAction: false
                    );
                // Any provider value not listed above gets an empty, non-actionable warning.
                default:
                    return new ExecutionProviderWarning(string.Empty, false);
            }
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
    /// Starts a download for the currently selected provider. Task events then drive progress,
    /// completion, failure and cancellation.
    /// </summary>
    private async Task StartDownloadComponents()
    {
        try
        {
            // Marks the download as running right away, before any awaited work.
            UpdateDownloadStatus(true, 0, "Preparing download...");

            // Cancels and unhooks any earlier tasks before the list is replaced, so their events
            // stop reaching the handlers.
            await CleanupDownloadTasks();

            _downloadTasks = await _downloadableComponentModel.DownloadComponentsAsync(ExecutionProvider);
            // A null or empty result ends the download state at once.
            if (_downloadTasks == null || _downloadTasks.Count == 0)
            {
                Log.Model.Info("No download tasks were created.");
                FinishDownload("No components to download");
                return;
            }

            foreach (var task in _downloadTasks)
            {
                RegisterTaskEvents(task);
            }
        }
        catch (Exception e)
        {
            // Any exception while starting resets the downloading flag and shows a failure message
            // instead of leaving the download running.
            Log.Model.Error(e, "Failed to start component download");
            FinishDownload("Failed to start download");
        }
    }

    /// <summary>
    /// Does nothing after disposal. The downloading flag is pushed only when it actually changes,
    /// which avoids re-running the NeedsComponentDownload check on every progress tick. Progress
    /// and text are pushed each time.
    /// </summary>
    private void UpdateDownloadStatus(bool isDownloading, int progress, string statusText)
    {
        if (_isDisposed)
            return;
        if (_isDownloadingSubject.Value != isDownloading)
            _isDownloadingSubject.OnNext(isDownloading);
        _downloadProgressSubject.OnNext(progress);
        _downloadProgressTextSubject.OnNext(statusText);
    }

    /// <summary>
    /// Ends the download with a message and leaves the progress value as it was. The warning is
    /// raised again so it reflects the component availability after the download.
    /// </summary>
    private void FinishDownload(string message)
    {
        if (_isDisposed)
            return;
        _downloadProgressTextSubject.OnNext(message);
        _isDownloadingSubject.OnNext(false);
        UpdateExecutionProviderWarning();
    }

    private void UpdateExecutionProviderWarning()
    {
        // Force notification by raising property changed
        this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
    }

    /// <summary>
    /// Each task gets its own progress subject. Sample passes on at most the latest value every 500
    /// ms, and the subscription lives in _cds until disposal.
    /// </summary>
    private void RegisterTaskEvents(ITask task)
    {
        var progressSubject = new Subject<int>();
        var progressSub = progressSubject
            .Sample(TimeSpan.FromMilliseconds(500))
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(p =>
            {
                // Ignores samples that arrive after cleanup has cleared the task list or after the
                // download has ended.
                if (_downloadTasks == null || _downloadTasks.Count == 0 || !_isDownloadingSubject.Value) return;

                // With several tasks, the overall value is the truncated average of each task's
                // Progress. For example, 40 and 75 give 57. With a single task, the sampled value
                // is used directly.
                var overall = _downloadTasks.Count > 1
                    ? (int)_downloadTasks.Average(t => t.Progress)
                    : p;

                UpdateDownloadStatus(
                    isDownloading: true,
                    progress: overall,
                    statusText: $"Downloading components: {overall}%");
            });
        _cds.Add(progressSub);

        // Forwards each raw progress report into the sampling pipeline.
        task.ProgressChanged += (int p) => progressSubject.OnNext(p);

        task.TaskCompleted += OnTaskCompleted;
        task.TaskFailed += OnTaskFailed;
        task.TaskCancelled += OnTaskCancelled;
    }

    /// <summary>
    /// Every task raises its own completion, so the handler waits until every task reports Progress
    /// of 100 or more. With two tasks, the first completion does nothing.
    /// </summary>
    private void OnTaskCompleted(ITask task, string result)
    {
        if (_downloadTasks == null || !_downloadTasks.All(t => t.Progress >= 100))
            return;

        UpdateDownloadStatus(
            isDownloading: false,
            progress: 100,
            statusText: "Download completed");

        // Runtime settings are refreshed only when the IsDownloading property already reads false
        // after the status update.
        UpdateExecutionProviderWarning();
        if (!IsDownloading)
        {
            _motionCaptureSettingsModel.RefreshRuntimeSettings();
        }
    }

    private void OnTaskFailed(ITask task, string message, string details)
    {
        // A single failed task ends the download state for all tasks.
        FinishDownload("Download failed: " + message);
    }

    private void OnTaskCancelled(ITask task)
    {
        // A single cancelled task also ends the whole download state.
        FinishDownload("Download cancelled");
    }

    private void CancelDownload()
    {
        // Cleanup is started without waiting for it, and its errors are only logged; the flag
        // below drops immediately.
        CleanupDownloadTasks().ForgetAsync(e => Log.VM.Error(e, "Failed to cancel component download"));

        _isDownloadingSubject.OnNext(false);

        // Restore previous provider
        _motionCaptureSettings.UpdateAndSaveIfNeeded(v => v.ExecutionProvider, _previousProvider);
        this.RaisePropertyChanged(nameof(ExecutionProvider));
        this.RaisePropertyChanged(nameof(ExecutionProviderWarning));
    }

    /// <summary>
    /// Cancels each task in turn, awaiting each one. It then removes the three handlers and
    /// disposes the task before clearing the list.
    /// </summary>
    private async Task CleanupDownloadTasks()
    {
        if (_downloadTasks == null)
        {
            return;
        }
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

    /// <summary>
    /// Can be called more than once. The flag is set first so that task events arriving during the
    /// cleanup that follows hit the disposed guards.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        _isDisposed = true;
        CleanupDownloadTasks().ForgetAsync(e => Log.VM.Error(e, "Failed to cancel component download"));
        // Releases the helpers and progress subscriptions collected in _cds. The remaining
        // helpers, subjects and the runtime model are released one by one below.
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
