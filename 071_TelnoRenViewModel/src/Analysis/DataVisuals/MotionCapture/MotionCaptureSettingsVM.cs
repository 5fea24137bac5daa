/*
 * Backs the motion capture settings panel. It merges loading and initialization-error state from
 * every live video capture source, and switches the camera list between live sources and the
 * sources of the take open for playback, based on the system state. It tracks whether the take in
 * the chosen viewport already has mocap data, and runs processing on that take with cancellation,
 * progress and analytics. `_cts` ties the processing command to the cancel command, and
 * `_progress` feeds `Progress`. `_mocapStage` is written by `UpdateMocapStatus` and read once per
 * run by `ProcessMotionCapture`. `Dispose` tears the subscriptions down.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Loc = TelnoRen.Model.Interfaces.Platform.Loc;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class MotionCaptureSettingsVM : ReactiveObject, IMotionCaptureSettingsVM
{
    /// <summary>
    /// Makes `Dispose` run its body once; it is set in the finally block, so a throwing disposal
    /// still makes later calls return early.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Read again on each access; this and `ProcessingMessage` become the text of the blocking task
    /// that `ProcessMotionCapture` registers.
    /// </summary>
    private static string ProcessingTitle => Loc.Service.GetString("Dialog.MotionCapture.Title.InProgress");

    private static string ProcessingMessage =>
        Loc.Service.GetString("Dialog.MotionCapture.Message.StillProcessing");

    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    private readonly IPlaybackModel _playbackModel;
    private readonly IWorkModel _workModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
    /// <summary>
    /// Holds the subscriptions registered through `AddTo`, so `Dispose` ends them together before
    /// the helpers below are released.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    private readonly ObservableAsPropertyHelper<bool> _isMocapButtonEnabledProp;
    private readonly ObservableAsPropertyHelper<bool> _isMocapButtonVisibleProp;
    private readonly ObservableAsPropertyHelper<bool> _isMotionCaptureToggleCheckedProp;
    private readonly ObservableAsPropertyHelper<double> _progressProp;
    private readonly ObservableAsPropertyHelper<bool> _hasTakeOpenInViewPortBProp;
    private readonly ObservableAsPropertyHelper<bool> _isMotionCaptureToggleEnabledProp;

    private readonly ICommand _processMotionCaptureCommand;

    private readonly ICommand _cancelMocapProcessingCommand;
    private readonly ICommand _closePopupCommand;

    /// <summary>
    /// A new source is made for each processing run and handed to the blocking task registration;
    /// `CancelMocapProcessing` cancels whichever source is current.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>
    /// Starts at 0 and is passed to the take model as an `IProgress` through `ToProgress`, so each
    /// reported value flows into `Progress`.
    /// </summary>
    private readonly BehaviorSubject<double> _progress = new(0);
    private readonly IMotionCaptureTakeCaptureModel _motionCaptureTakeCaptureModel;

    private readonly ObservableAsPropertyHelper<bool> _isLoadingObs;
    private readonly ObservableAsPropertyHelper<bool> _isLongLoadingObs;
    private readonly ObservableAsPropertyHelper<bool> _isTakeModelLoadingObs;
    private readonly ObservableAsPropertyHelper<IList<string>> _initializationErrorObs;
    private readonly ObservableAsPropertyHelper<bool> _hasInitializationErrorObs;

    public bool IsLoading => _isLoadingObs.Value;
    public bool IsLongLoading => _isLongLoadingObs.Value;
    public bool IsTakeModelLoading => _isTakeModelLoadingObs.Value;
    public IList<string> InitializationErrors => _initializationErrorObs.Value;
    public bool HasInitializationError => _hasInitializationErrorObs.Value;
    /// <summary>
    /// Points at either the live or the playback bound collection; the system state subscription
    /// reassigns it and raises the change by hand, since it is a plain property.
    /// </summary>
    public ReadOnlyObservableCollection<IMotionCaptureVideoSourceVM> VideoSources { get; private set; }

    /// <summary>
    /// Filled only by `UpdateVideoSourcesPlayback` and bound into the collection used while in
    /// playback.
    /// </summary>
    private readonly SourceList<IMotionCaptureVideoSourceVM> _videoSourcesPlaybackSourceList = new();

    [Reactive] public partial bool IsInPlayback { get; private set; }
    [Reactive] public partial bool IsProcessing { get; private set; }
    [Reactive] public partial string MocapStatusText { get; private set; }
    [Reactive] public partial bool IsMissingCameraCalibration { get; private set; }
    [Reactive] public partial ViewPort ViewPortToProcess { get; set; }
    [Reactive] public partial bool IsErrorPopupToggleChecked { get; set; }
    [Reactive] public partial bool IsCameraListVisiblePlayback { get; set; }

    /// <summary>
    /// The stage sent with analytics; `UpdateMocapStatus` switches it to reprocessing when the take
    /// in the chosen viewport already has mocap data.
    /// </summary>
    private MotionCaptureStageEnum _mocapStage = MotionCaptureStageEnum.PlaybackProcessing;

    public MotionCaptureSettingsVM(
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureTakeCaptureModel motionCaptureTakeCaptureModel,
        ISystemStateModel systemStateModel,
        IPlaybackModel playbackModel,
        IToastVM toastVm,
        IWorkModel workModel,
        ICaptureModel captureModel,
        ISchedulers schedulers,
        IUnitOfWork unitOfWork,
        ICollectAnalyticsFactory collectAnalyticsFactory,
        IMessageDialogService messageDialogService)
    {
        // `messageDialogService` is used only inside the command lambda, so this check surfaces a
        // null at construction instead of on the first platform failure.
        ArgumentNullException.ThrowIfNull(messageDialogService);

        _motionCaptureSettingsModel = motionCaptureSettingsModel;
        _motionCaptureTakeCaptureModel = motionCaptureTakeCaptureModel;
        _playbackModel = playbackModel;
        _workModel = workModel;
        _unitOfWork = unitOfWork;
        _collectAnalyticsFactory = collectAnalyticsFactory;
        // Default label, kept until `UpdateMocapStatus` finds a take in the chosen viewport.
        MocapStatusText = "Process Mocap";

        _progressProp = _progress
            .ToProperty(this, v => v.Progress);

        // `IsProcessing` stays true for the whole run and is cleared in finally. Catch order
        // matters: cancellation first, then a `PlatformNotSupportedException` other than
        // `GpuNotSupportedException`, which gets a dialog showing the exception text; everything
        // else, including `GpuNotSupportedException`, gets the generic failure toast.
        _processMotionCaptureCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                IsProcessing = true;

                var hadEligibleVideos = await ProcessMotionCapture().ConfigureAwait(false);
                toastVm.ShowToast(Loc.Service.GetString(hadEligibleVideos ? "Toast.MotionCaptureComplete" : "Toast.MotionCaptureNoEligibleVideos"));
            }
            catch (OperationCanceledException)
            {
                Log.VM.Debug("Motion capture processing canceled");
                toastVm.ShowToast(Loc.Service.GetString("Toast.MotionCaptureCanceled"));
            }
            catch (PlatformNotSupportedException ex) when (ex is not GpuNotSupportedException)
            {
                Log.VM.Warn(ex, "Motion capture not processed: the GPU components for the selected engine are not installed");
                messageDialogService.ShowInfoDialog(Loc.Service.GetString("Toast.MotionCaptureFailed"),
                    ex.Message);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to process motion capture");
                toastVm.ShowToast(Loc.Service.GetString("Toast.MotionCaptureFailed"));
            }
            finally
            {
                IsProcessing = false;
            }
        });

        _cancelMocapProcessingCommand = ReactiveCommand.Create(CancelMocapProcessing);
        _closePopupCommand = ReactiveCommand.Create(ClosePopup);

        _isMocapButtonEnabledProp = motionCaptureSettingsModel.IsMocapButtonEnabled
            .ToProperty(this, vm => vm.IsMocapButtonEnabled);

        _isMocapButtonVisibleProp = motionCaptureSettingsModel.IsFeatureFlagEnabled
            .ToProperty(this, vm => vm.IsMocapButtonVisible);

        // False both when viewport B has no entry and when its entry holds no take.
        _hasTakeOpenInViewPortBProp = playbackModel.ActivePlaybackTakeB
            .Select(v => v?.Take is not null)
            .ToProperty(this, vm => vm.HasTakeOpenInViewPortB);

        // Re-evaluates status whenever the active takes change or another viewport is chosen;
        // `CombineLatest` waits until both have emitted, and the result moves to the UI dispatcher
        // because it sets bound properties.
        playbackModel.ActivePlaybackTakes
            .CombineLatest(this.WhenAnyValue(vm => vm.ViewPortToProcess),
                (takes, viewPort) => (takes, viewPort))
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(res => UpdateMocapStatus(res.takes, res.viewPort))
            .AddTo(_cds);

        // Keeps only video sources; the casts in the pipelines below depend on this filter.
        var captureSourcesObservable = captureModel.CaptureSources
            .Connect()
            .Filter(v => v is ICaptureModelSourceVideo);

        // Each time the set of sources changes, it collects every source's `IsLoading` stream and
        // combines the latest values; `Switch` drops the previous combination. For example,
        // sources reporting false, true, false give `IsLoading` true.
        _isLoadingObs =
            captureSourcesObservable
                .Transform(v =>
                    ((IMotionCaptureModel)((ICaptureModelSourceVideo)v).MotionCaptureLiveModel).IsLoading)
                .ToCollection()
                .Select(observables => observables
                    .CombineLatest())
                .Switch()
                .Select(values => values.Any(v => v))
                .ToProperty(this, vm => vm.IsLoading)
                .AddTo(_cds);

        // Same aggregation as `IsLoading`, but for `IsLongLoading` and observed on the default
        // scheduler.
        _isLongLoadingObs =
            captureSourcesObservable
                .ObserveOn(schedulers.Default)
                .Transform(v =>
                    ((IMotionCaptureModel)((ICaptureModelSourceVideo)v).MotionCaptureLiveModel).IsLongLoading)
                .ToCollection()
                .Select(observables => observables
                    .CombineLatest())
                .Switch()
                .Select(values => values.Any(v => v))
                .ToProperty(this, vm => vm.IsLongLoading)
                .AddTo(_cds);

        // Null errors are dropped and messages deduplicated; two sources that fail with the same
        // message give one entry.
        _initializationErrorObs = captureSourcesObservable
            .Transform(v => ((ICaptureModelSourceVideo)v).MotionCaptureLiveModel.InitializationError)
            .ToCollection()
            .Select(observables => observables
                .CombineLatest())
            .Switch()
            .Select(list => list
                .Where(ex => ex is not null)
                .Select(ex => ex.Message)
                .Distinct()
                .ToList())
            .ToProperty(this, vm => vm.InitializationErrors)
            .AddTo(_cds);

        // `WhereNotNull` skips the helper's initial null; the resulting flag goes to the settings
        // model, whose `HasInitializationError` stream then drives the property below.
        this.WhenAnyValue(vm => vm.InitializationErrors)
            .WhereNotNull()
            .Select(exceptions => exceptions.Any())
            .SubCatchLog(motionCaptureSettingsModel.SetHasInitializationError)
            .AddTo(_cds);

        _hasInitializationErrorObs = motionCaptureSettingsModel.HasInitializationError
            .ToProperty(this, vm => vm.HasInitializationError);

        _isTakeModelLoadingObs = motionCaptureTakeCaptureModel.IsLoading
            .ToProperty(this, vm => vm.IsTakeModelLoading)
            .AddTo(_cds);

        // `AutoRefresh` re-emits a source when its lens correction flag or camera angle changes,
        // and `transformOnRefresh` true rebuilds its view model then. `Bind` with 25 sends a reset
        // rather than item changes for batches larger than 25.
        captureSourcesObservable
            .ObserveOn(schedulers.UiDispatcher)
            .Transform(v => ((ICaptureModelSourceVideo)v).VideoDevice.VideoSource)
            .AutoRefresh(video => video.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled)
            .AutoRefresh(video => video.CameraAngle)
            .Transform(v => (IMotionCaptureVideoSourceVM)new MotionCaptureVideoSourceVM(v, _unitOfWork), true)
            .Bind(out var videoSourcesLive, 25)
            .SubCatchLog()
            .AddTo(_cds);

        _videoSourcesPlaybackSourceList.Connect()
            .Bind(out var videoSourcesPlayback, 25)
            .SubCatchLog()
            .AddTo(_cds);

        // `Playback` selects the playback list; every other state selects the live list.
        systemStateModel.SystemStateObservable
            .Subscribe(v =>
            {
                var isInPlayback = v == SystemStateEnum.Playback;
                IsInPlayback = isInPlayback;

                VideoSources = isInPlayback ? videoSourcesPlayback : videoSourcesLive;

                this.RaisePropertyChanged(nameof(VideoSources));
            })
            .AddTo(_cds);

        _isMotionCaptureToggleEnabledProp = motionCaptureSettingsModel.IsMocapAvailable
            .ToProperty(this, vm => vm.IsMotionCaptureToggleEnabled);

        _isMotionCaptureToggleCheckedProp = motionCaptureSettingsModel.IsMocapAvailableAndChecked
            .ToProperty(this, x => x.IsMotionCaptureToggleChecked);
    }

    private void ClosePopup() => IsErrorPopupToggleChecked = false;

    /// <summary>
    /// The any-take flag covers all active takes. Only the take in the chosen viewport drives the
    /// source list, label, stage, camera list visibility and calibration flag. With no take there,
    /// the list is cleared and the other values keep their previous state.
    /// </summary>
    private void UpdateMocapStatus(
        IList<PlaybackModelTakeEntry> activeTakes,
        ViewPort viewPort)
    {
        // A null `MotionCaptureDataList` counts as no data, because a null count compared with 0
        // is false.
        _motionCaptureSettingsModel.SetHasOpenTakeWithMocap(
            activeTakes.Any(take => take.Take?.DataFromFiles.MotionCaptureDataList?.Count > 0));

        PlaybackModelTakeEntry? take = activeTakes.FirstOrDefault(take => take.ViewPort == viewPort);

        UpdateVideoSourcesPlayback(take?.Take, viewPort);

        if (take?.Take is not null)
        {
            var hasMocapData = take.Take.DataFromFiles.MotionCaptureDataList?.Count > 0;
            MocapStatusText = hasMocapData ? "Reprocess Mocap" : "Process Mocap";

            _mocapStage = hasMocapData ? MotionCaptureStageEnum.PlaybackReprocessing : MotionCaptureStageEnum.PlaybackProcessing;

            IsCameraListVisiblePlayback = hasMocapData;
            // True only when the take has no mocap data yet and at least one of its videos lacks
            // lens intrinsics correction.
            IsMissingCameraCalibration = !hasMocapData & (take.Take?.Entity.Data.Videos.Any(
                clip => clip.LensIntrinsicsCorrection is null) ?? true);
        }
    }

    private void UpdateVideoSourcesPlayback(
        ITakeWithData? take,
        ViewPort viewPort)
    {
        // No take in the viewport means an empty playback camera list.
        if (take is null)
        {
            _videoSourcesPlaybackSourceList.Clear();
            return;
        }

        // The view models are built before `Edit`, so subscribers see one change set holding the
        // clear and the additions together.
        var sources = _playbackModel.GetVideoSources((TelnoRen.Model.Interfaces.ViewPort)viewPort).Values
            .Select(source => (MotionCaptureVideoSourceVM)new MotionCaptureVideoSourceVM(source, _unitOfWork))
            .ToList();

        _videoSourcesPlaybackSourceList.Edit(list =>
        {
            list.Clear();
            list.AddRange(sources);
        });
    }

    /// <summary>
    /// Returns whether the take model found eligible videos, and returns true without processing
    /// when the chosen viewport has no take. Analytics record Completed, Canceled or Failed. A
    /// successful, uncanceled run reopens the take.
    /// </summary>
    private async Task<bool> ProcessMotionCapture()
    {
        // The previous run's source is disposed before the new one replaces it, so a cancel aimed
        // at the current run reaches this source.
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        var analytics = _collectAnalyticsFactory.CreateForAnalysis();

        // The registration is released when the using block exits, including on the early return
        // and on exceptions.
        using (_workModel.RegisterBlockingTask(
            ProcessingTitle,
            ProcessingMessage,
            _cts,
            StateChangeOperationEnum.StartCapture,
            TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK,
            MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum.Warning))
        {
            // Only viewports A and B are handled; any other value throws before the try block, so
            // no analytics are sent and the command shows the generic failure toast.
            PlaybackModelTakeEntry? takeToProcess = ViewPortToProcess switch
            {
                ViewPort.A => _playbackModel.ActivePlaybackTakeA.Value,
                ViewPort.B => _playbackModel.ActivePlaybackTakeB.Value,
                _ => throw new ArgumentOutOfRangeException()
            };

            if (takeToProcess?.Take is null)
            {
                return true;
            }

            // Taken before processing: the reopen below runs UpdateMocapStatus, which switches
            // _mocapStage to reprocessing once the take has mocap data.
            var mocapStage = _mocapStage;

            try
            {
                // Frames are never skipped; both thresholds are read once here, so changing them
                // during a run does not affect it.
                var skippingStrategy = new EveryFrameDetectionStrategy();
                var personPoseDetectConfig = new PersonPoseDetectConfig(skippingStrategy,
                    takeToProcess.Take.Entity.Activity.ToSelectionStrategy(),
                    _motionCaptureSettingsModel.DetectionConfidenceThreshold.Value,
                    _motionCaptureSettingsModel.JointConfidenceThreshold.Value);

                var token = _cts.Token;

                var hadEligibleVideos = await _motionCaptureTakeCaptureModel.ProcessMotionCapture(
                    takeToProcess.Take,
                    personPoseDetectConfig,
                    _progress.ToProgress(),
                    token).ConfigureAwait(false);

                // Read after the call, so a run that returns normally after a cancel request skips
                // the reopen but still records Completed when videos were eligible.
                var wasCanceled = token.IsCancellationRequested;

                if (hadEligibleVideos)
                {
                    if (!wasCanceled)
                    {
                        // Reload the take in its updated state so the view model reflects current data.
                        await _workModel.OpenTakeAsync(
                            (TelnoRen.Model.Interfaces.ViewPort)ViewPortToProcess,
                            takeToProcess.Take.Id,
                            true);

                        // If the reopened take now has mocap data, mocap display is turned on,
                        // passing true where the toggle setter passes `IsInPlayback`.
                        if (_motionCaptureSettingsModel.HasOpenTakeWithMocapData.Value)
                        {
                            _motionCaptureSettingsModel.SetShowMotionCaptureInSettings(true, true);
                        }
                    }

                    // Nothing is recorded when no video was eligible.
                    await analytics
                        .CollectMocapAsync(takeToProcess.Take.Entity, mocapStage, CollectStatusEnum.Completed)
                        .ConfigureAwait(false);
                }

                return hadEligibleVideos;
            }
            catch (OperationCanceledException)
            {
                // Records the cancellation and rethrows, so the command shows the canceled toast.
                await analytics
                    .CollectMocapAsync(takeToProcess.Take.Entity, mocapStage, CollectStatusEnum.Canceled)
                    .ConfigureAwait(false);

                throw;
            }
            catch (Exception)
            {
                // Records the failure and rethrows for the command's error handling.
                await analytics
                    .CollectMocapAsync(takeToProcess.Take.Entity, mocapStage, CollectStatusEnum.Failed)
                    .ConfigureAwait(false);

                throw;
            }
        }
    }

    /// <summary>
    /// Does nothing before the first run; after a run it still cancels that run's source.
    /// </summary>
    private void CancelMocapProcessing() => _cts?.Cancel();

    public bool IsMocapButtonEnabled => _isMocapButtonEnabledProp.Value;
    public bool IsMocapButtonVisible => _isMocapButtonVisibleProp.Value;
    public ICommand ProcessMocapCommand => _processMotionCaptureCommand;
    public ICommand CancelMocapProcessingCommand => _cancelMocapProcessingCommand;
    public ICommand ClosePopupCommand => _closePopupCommand;
    public double Progress => _progressProp!.Value;
    public bool HasTakeOpenInViewPortB => _hasTakeOpenInViewPortBProp!.Value;
    public bool IsMotionCaptureToggleEnabled => _isMotionCaptureToggleEnabledProp.Value;

    /// <summary>
    /// The setter stores nothing: it forwards the value and the current playback state to the
    /// model. The getter reflects the model's available-and-checked stream, so a binding re-reading
    /// it after the raised change sees whatever that stream last produced.
    /// </summary>
    public bool IsMotionCaptureToggleChecked
    {
        get => _isMotionCaptureToggleCheckedProp.Value;
        set
        {
            _motionCaptureSettingsModel.SetShowMotionCaptureInSettings(value, IsInPlayback);
            this.RaisePropertyChanged();
        }
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Subscriptions end first so no pipeline pushes into helpers or subjects that are
            // being disposed.
            _cds.Dispose();
            _cts?.Dispose();

            _isMocapButtonEnabledProp.Dispose();
            _isMocapButtonVisibleProp.Dispose();
            _isMotionCaptureToggleCheckedProp.Dispose();
            _progress.Dispose();
            _progressProp.Dispose();
            _hasTakeOpenInViewPortBProp.Dispose();
            _isMotionCaptureToggleEnabledProp.Dispose();

            _isLoadingObs.Dispose();
            _isLongLoadingObs.Dispose();
            _isTakeModelLoadingObs.Dispose();
            _initializationErrorObs.Dispose();
            _hasInitializationErrorObs.Dispose();

            _videoSourcesPlaybackSourceList.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
