#nullable enable
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using LiquidState;
using LiquidState.Awaitable;
using LiquidState.Awaitable.Core;
using LiquidState.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using Nito.AsyncEx;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Video.Core;
using MelraLin.Video.Common;
using VideoException = MelraLin.Video.Core.VideoException;
using TimeInterval = MelraLin.Utils.Types.TimeInterval;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Implements ICaptureModel and owns the mirrored source list, the clock factory and the current
/// clock, all of which Dispose disposes.
/// </summary>
public sealed class CaptureModel : ICaptureModel
{
    #region MEMBERS

    /// <summary>
    /// Local mirror fed from the provider's changeset stream; its add and remove handlers start,
    /// park or stop individual sources, and Dispose disposes every item and then the list.
    /// </summary>
    private readonly SourceList<ICaptureModelSource> _captureSources;
    private readonly IAnalysisLiveModel _analysisLiveModel;
    private readonly ISettingsModel _settingsModel;

    /// <summary>
    /// StartCapture registered with a TimeSpan parameter; firing it through this object is what
    /// carries the trigger time into TransitionHandlerStartCapture.
    /// </summary>
    private readonly ParameterizedTrigger<CaptureModelTrigger, TimeSpan> _startCaptureTrigger;

    /// <summary>
    /// Transitions run on the scheduler's TaskScheduler while CurrentState is read from many
    /// threads, often outside the lock, so every state test in this class is a snapshot that a
    /// concurrent transition can overtake.
    /// </summary>
    private readonly ScheduledAwaitableStateMachine<CaptureModelState, CaptureModelTrigger> _stateMachine;

    /// <summary>
    /// Holds the current session's progress stream; FillBufferProgress switches to each newly
    /// pushed inner stream, so subscribers follow the latest buffering session. It starts as a
    /// single 0.
    /// </summary>
    private readonly BehaviorSubject<IObservable<double>> _fillBufferProgress = new(Observable.Return(0d));
    /// <summary>
    /// Same pattern as the progress subject, starting as a single zero duration.
    /// </summary>
    private readonly BehaviorSubject<IObservable<TimeSpan>> _fillBufferDurationRemaining = new(Observable.Return(TimeSpan.Zero));

    /// <summary>
    /// Token source of the start that currently owns the buffering session, or null. A stop or
    /// teardown disposes and clears it; a start in flight detects that by finding null or a
    /// different instance.
    /// </summary>
    private AutoCancelCancellationTokenSource? _bufferingCts;
    /// <summary>
    /// Holds the _bufferingCts instance of a start from Stopped that has passed its last
    /// cancellation check; StopBufferingAsync compares against it to decide between deferring the
    /// stop and cancelling the start.
    /// </summary>
    private object? _startPastLastCheck;
    /// <summary>
    /// Set by StopBufferingAsync when the start marked in _startPastLastCheck can no longer be
    /// cancelled; the start reads and clears it after committing and then runs the stop itself.
    /// </summary>
    private bool _stopRequestedPastLastCheck;
    /// <summary>
    /// Bumped by each stop teardown and by Dispose. A start or an after-take restart records it
    /// first and gives up when it has changed, which means a teardown ran in between.
    /// </summary>
    private int _bufferingTeardownGeneration;
    /// <summary>
    /// Number of stop teardowns currently running; while nonzero a new start discards itself
    /// instead of claiming _bufferingCts, and parameter restarts do nothing.
    /// </summary>
    private int _bufferingTeardownInFlight;
    /// <summary>
    /// Clock of the current buffering session; replaced and disposed by the next start, and null
    /// until the first start gets that far.
    /// </summary>
    private Ref<IPrecisionClock>? _clock;
    private bool _isDisposed;
    private readonly DisposableGroup _subs = new();
    private readonly object _syncRoot = new();
    /// <summary>
    /// Signals that a source added during buffering has started, which feeds the throttled
    /// revalidation below.
    /// </summary>
    private readonly Subject<Unit> _addedSourceStarted = new();
    private readonly AddedCameraStartFailureNotices _addedCameraStartFailures = new();
    /// <summary>
    /// Enabled sources added while the model was not buffering; they are started once a later start
    /// commits, or dropped when removed.
    /// </summary>
    private readonly HashSet<ICaptureModelSource> _addedBeforeBufferingCommitted = new();
    /// <summary>
    /// Serializes StartBufferingAsync and the parameter restart so a start never overlaps another
    /// start or restart.
    /// </summary>
    private readonly AsyncLock _startBufferingLock = new();

    private readonly IQualisysRtClientModel _qualisysRtClientModel;
    private readonly ICaptureTimingModel _captureTimingModel;
    private readonly IGCLatencyService _gcLatencyService;
    private readonly ICanStartBufferingService? _canStartBufferingService;
    private readonly ICaptureSources _captureSourcesProvider;
    /// <summary>
    /// Incremented for each distinct capture-parameters value; compared with
    /// _bufferingParametersVersion to decide whether the running session already reflects the
    /// current parameters.
    /// </summary>
    private int _captureParametersVersion;
    /// <summary>
    /// Value of _captureParametersVersion recorded when a start from Stopped began; read and
    /// written only while the start lock is held.
    /// </summary>
    private int _bufferingParametersVersion;
    /// <summary>
    /// Handle from the GC latency service for SustainedLowLatency during buffering; disposing it
    /// ends that mode.
    /// </summary>
    private IDisposable? _bufferingGCMode;
    /// <summary>
    /// Handle for LowLatency during a take; released by the stop teardown and by Dispose, but not
    /// by the after-take restart.
    /// </summary>
    private IDisposable? _captureGCMode;
    /// <summary>
    /// Size of the not-ready set at the last log line, so the not-ready list is logged only when
    /// its size changes.
    /// </summary>
    private int _lastNotReadyCount;

    private readonly IStationModel _stationModel;
    private readonly IPlateDistributionCoordinator? _plateDistributionCoordinator;
    /// <summary>
    /// True while this model holds a SuppressDistribution call that has not yet been paired with
    /// ResumeDistribution.
    /// </summary>
    private bool _distributionSuppressed;
    /// <summary>
    /// One-shot drift guard: 1 while a drift block has been handled in the current buffering
    /// session, reset to 0 when buffering starts again.
    /// </summary>
    private int _driftBlockInFlight;

    #endregion

    #region CONSTRUCTORS

    /// <summary>
    /// Builds the state machine and every reactive subscription. A null stationModel,
    /// settingsModel, clockFactory, qualisysRtClientModel or gcLatencyService throws, and
    /// plateDistributionCoordinator may be omitted, in which case suppress and resume calls are
    /// skipped.
    /// </summary>
    public CaptureModel(
        ICaptureSources captureSources,
        ISettingsModel settingsModel,
        IPrecisionClockFactory clockFactory,
        ISchedulers schedulerProvider,
        IAnalysisLiveModel analysisLiveModel,
        ICanStartBufferingService canStartBufferingService,
        ICaptureTimingModel captureTimingModel,
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        IGCLatencyService gcLatencyService,
        IQualisysRtClientModel qualisysRtClientModel,
        IStationModel stationModel,
        IPlateDistributionCoordinator? plateDistributionCoordinator = null)
    {
        ArgumentNullException.ThrowIfNull(stationModel, nameof(stationModel));
        _stationModel = stationModel;
        _schedulers = schedulerProvider;
        _plateDistributionCoordinator = plateDistributionCoordinator;
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        ClockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        // Stored without a null check; later uses go through null-conditional calls, and the drift
        // subscriptions below are skipped when it is null.
        _analysisLiveModel = analysisLiveModel!;
        _canStartBufferingService = canStartBufferingService!;
        _qualisysRtClientModel = qualisysRtClientModel ?? throw new ArgumentNullException(nameof(qualisysRtClientModel));
        _captureTimingModel = captureTimingModel!;
        _gcLatencyService = gcLatencyService ?? throw new ArgumentNullException(nameof(gcLatencyService));

        AwaitableConfiguration<CaptureModelState, CaptureModelTrigger> configuration = StateMachineFactory.CreateAwaitableConfiguration<CaptureModelState, CaptureModelTrigger>();
        // The parameterized trigger object must exist before the FullBufferReached configuration
        // below, which permits StartCapture through it.
        _startCaptureTrigger = configuration.SetTriggerParameter<TimeSpan>(CaptureModelTrigger.StartCapture);

        // Entering Stopped runs the teardown handler. A StopBuffering while already Stopped is
        // ignored instead of reported as unhandled, and StartBuffering is the only way out of
        // Stopped.
        configuration.ForState(CaptureModelState.Stopped)
            .OnEntry(TransitionHandlerStopBufferingAsync)
            .Ignore(CaptureModelTrigger.StopBuffering)
            .Permit(CaptureModelTrigger.StartBuffering, CaptureModelState.Buffering,
                transition => TransitionHandlerStartBuffering(transition, isRestart: false));

        // RestartBuffering re-enters Buffering without a transition action. BufferingReady is
        // ignored because the polling pipeline emits it on every tick until the buffer is full.
        configuration.ForState(CaptureModelState.Buffering)
            .Ignore(CaptureModelTrigger.BufferingReady)
            .PermitReentry(CaptureModelTrigger.RestartBuffering)
            .Permit(CaptureModelTrigger.StopBuffering, CaptureModelState.Stopped)
            .Permit(CaptureModelTrigger.FullBufferReached, CaptureModelState.FullBufferReached);

        // BufferingReady here means coverage fell short again, so the state drops back to
        // Buffering. StartCapture passes its trigger time into TransitionHandlerStartCapture.
        configuration.ForState(CaptureModelState.FullBufferReached)
            .Ignore(CaptureModelTrigger.RestartBuffering)
            .Ignore(CaptureModelTrigger.FullBufferReached)
            .Permit(CaptureModelTrigger.StopBuffering, CaptureModelState.Stopped)
            .Permit(CaptureModelTrigger.BufferingReady, CaptureModelState.Buffering)
            .Permit(_startCaptureTrigger, CaptureModelState.CaptureRunning,
                (_, triggerTime) => TransitionHandlerStartCapture(triggerTime));

        // After a take, RestartBuffering runs the start handler with isRestart true and returns to
        // Buffering; FullBufferReached ticks from the still-running pipeline are ignored during
        // the take.
        configuration.ForState(CaptureModelState.CaptureRunning)
            .Ignore(CaptureModelTrigger.FullBufferReached)
            .Permit(CaptureModelTrigger.RestartBuffering, CaptureModelState.Buffering,
                transition => TransitionHandlerStartBuffering(transition, isRestart: true))
            .Permit(CaptureModelTrigger.StopBuffering, CaptureModelState.Stopped);

        // The machine begins in Stopped, and its transitions run on the provided TaskScheduler.
        _stateMachine = new(CaptureModelState.Stopped, configuration, schedulerProvider.TaskScheduler);

        _stateMachine.InvalidState += args =>
            Log.Model.Warn($"Invalid state: {args.Trigger} => {args.TargetState}");
        // A StartCapture fired in a state that does not permit it becomes
        // CaptureModelStartCaptureNotAllowed, which TryStartCaptureAsync catches and maps to a
        // null result; any other unhandled trigger is only logged.
        _stateMachine.UnhandledTrigger += args =>
        {
            if (args.Trigger == CaptureModelTrigger.StartCapture)
            {
                throw new CaptureModelStartCaptureNotAllowed();
            }
            Log.Model.Info($"Unhandled trigger {args.Trigger}, current state is {args.CurrentState}");
        };

        // Replay(1).RefCount shares one event hookup and hands each late subscriber the last
        // transition; CurrentState and the transition log both read from it.
        IObservable<TransitionExecutedEventArgs<CaptureModelState, CaptureModelTrigger>> transitionExecutedObs =
            Observable
                .FromEvent<Action<TransitionExecutedEventArgs<CaptureModelState, CaptureModelTrigger>>,
                    TransitionExecutedEventArgs<CaptureModelState, CaptureModelTrigger>>(
                    ev => _stateMachine.TransitionExecuted += ev,
                    ev => _stateMachine.TransitionExecuted -= ev)
                .Replay(1)
                .RefCount();

        // Reports Stopped until the first transition executes, then the target state of each
        // transition.
        CurrentState = transitionExecutedObs
            .Select(v => v.CurrentState)
            .ObserveAsProperty(CaptureModelState.Stopped);

        _subs.Add(transitionExecutedObs.Subscribe(s =>
            Log.Model.Info($"Trigger: {s.Trigger}, State: {s.PastState} = > {s.CurrentState}")));

        _captureSourcesProvider = captureSources;
        // The mirror list is fed by the provider's changeset stream, so adds and removals there
        // reach the handlers below.
        _captureSources = new SourceList<ICaptureModelSource>(captureSources.Sources.Connect());

        // Synchronize holds _syncRoot while each add or remove is dispatched, so the synchronous
        // part of a handler serializes with other locked sections. invokeOnUnsubscribe runs the
        // removal handler for every remaining source when the subscription is disposed.
        _subs.Add(
            _captureSources
                .Connect()
                .Synchronize(_syncRoot)
                .OnItemRemoved(v => OnCaptureSourceRemovedAsync(v).ForgetAsync(), invokeOnUnsubscribe: true)
                .OnItemAdded(v => OnCaptureSourceAddedAsync(v).ForgetAsync())
                .SubCatchLog());

        // Revalidate whenever the capture-source set changes, or an added source starts, while
        // buffering. The Throttle collapses per-source changesets into one trailing edge. The
        // state filter must sit AFTER Throttle: Throttle forwards only the final value in each
        // quiet window, so a state filter that precedes it can discard the buffering trailing
        // edge while the last changeset arrives in a non-buffering state.
        _subs.Add(
            _captureSources
                .Connect()
                .Select(_ => Unit.Default)
                .Merge(_addedSourceStarted)
                .Throttle(TimeSpan.FromMilliseconds(250), schedulerProvider.Default)
                .Where(_ =>
                    _stateMachine.CurrentState is CaptureModelState.Buffering
                        or CaptureModelState.FullBufferReached)
                .Where(_ => !_stationModel.IsSwitchingStation)
                .SubCatchLog(_ =>
                {
                    // Live analysis is rebuilt first; when the revalidation then stops buffering,
                    // the stop teardown stops live analysis again.
                    RestartAnalysisLiveModel();
                    RevalidateBufferingSetup();
                }));

        // True in Buffering and FullBufferReached; DistinctUntilChanged makes moves between those
        // two states produce no new value.
        IObservable<bool> isBuffering = CurrentState
            .Select(state => state is CaptureModelState.Buffering or CaptureModelState.FullBufferReached)
            .DistinctUntilChanged();

        // Suppress plate distribution while capture is active (any state but Stopped) and resume
        // it on a return to Stopped. Calls are gated on _distributionSuppressed so that every
        // suppress is paired with exactly one resume.
        IObservable<bool> isCaptureActive = CurrentState
            .Select(state => state != CaptureModelState.Stopped)
            .DistinctUntilChanged();

        // The flags change under the lock, but the coordinator is called after the lock is
        // released, so its own work never runs while _syncRoot is held.
        _subs.Add(isCaptureActive.SubCatchLog(isActive =>
        {
            bool suppressNow = false;
            bool resumeNow = false;
            lock (_syncRoot)
            {
                // Dispose releases a held suppress itself.
                if (_isDisposed)
                    return;
                if (isActive && !_distributionSuppressed)
                {
                    _distributionSuppressed = true;
                    suppressNow = true;
                }
                else if (!isActive && _distributionSuppressed)
                {
                    _distributionSuppressed = false;
                    resumeNow = true;
                }
            }
            if (suppressNow) _plateDistributionCoordinator?.SuppressDistribution();
            else if (resumeNow) _plateDistributionCoordinator?.ResumeDistribution();
        }));

        // Each value that differs from the previous one bumps the version and queues a restart
        // without waiting; the restart compares versions, so a value that buffering already
        // started with does not restart it.
        _subs.Add(
            currentCaptureParametersModel.CurrentCaptureParameters
                .DistinctUntilChanged()
                .Subscribe(_ =>
                {
                    Interlocked.Increment(ref _captureParametersVersion);
                    RestartBufferingForNewCaptureParametersWithoutWaiting();
                }));

        // Skip(1) drops the station value present at subscription. A later station change while
        // buffering only rebuilds live analysis and does not restart the sources.
        _subs.Add(
            stationModel.ActiveStation
                .Skip(1)
                .WithLatestFrom(isBuffering, (_, isBuffering) => isBuffering)
                .Where(isBuffering => isBuffering)
                .Subscribe(_ => RestartAnalysisLiveModel()));

        // DistinctUntilChanged and Where keep only the edges where switching becomes false, and
        // Skip(1) drops the first of them. Unlike RevalidateBufferingSetup, a failing check here
        // only shows a dialog and leaves buffering running.
        _subs.Add(
            _stationModel.IsSwitchingStationObs
                .DistinctUntilChanged()
                .Where(switching => !switching)
                .Skip(1)
                .Subscribe(switchingValue =>
                {
                    var curr = _stateMachine.CurrentState;
                    if (curr is not (CaptureModelState.Buffering or CaptureModelState.FullBufferReached))
                        return;

                    RestartAnalysisLiveModel();

                    try
                    {
                        _canStartBufferingService?.PreBufferingCheck(_captureSources.Items.ToList());
                    }
                    catch (CaptureSetupValidationException block)
                    {
                        var msg = new TelnoRenDialogMessage(
                            block.GetShortTitle(),
                            block.GetFriendlyExplanation(),
                            MessageBoxButton.OK,
                            TelnoRenDialogsEnum.Error);

                        // GalaSoft Messenger delivers to recipients synchronously, so sending on
                        // the thread pool keeps the subscription from waiting on dialog handling.
                        Task.Run(() => Messenger.Default.Send(msg));
                    }
                    catch (CaptureModelExceptionType em)
                        when (em.ExceptionType == CaptureModelExceptionTypeEnum.NoDataSources)
                    {
                        Log.Model.Info("No capture devices after station switch");

                        var msg = new TelnoRenDialogMessage(
                            "No Capture Devices",
                            "All capture devices have been disconnected. Please reconnect a device to continue.",
                            MessageBoxButton.OK,
                            TelnoRenDialogsEnum.Warning);

                        Task.Run(() => Messenger.Default.Send(msg));
                    }
                }));

        // Drift handling needs the live analysis model, so both drift subscriptions are set up
        // only when one was supplied.
        if (_analysisLiveModel is not null)
        {
            _subs.Add(
                _analysisLiveModel.DeviceLayoutDriftDetected
                    .SubCatchLog(failure =>
                    {
                        // Drift is acted on only while buffering and outside a station switch;
                        // drift that arrives otherwise is picked up again by the re-check below
                        // when buffering next starts.
                        if (_stateMachine.CurrentState is not (CaptureModelState.Buffering or CaptureModelState.FullBufferReached))
                        {
                            Log.Model.Info("Ignoring device layout drift while not buffering");
                            return;
                        }

                        if (_stationModel.IsSwitchingStation)
                        {
                            Log.Model.Info("Ignoring device layout drift during station switch");
                            return;
                        }

                        HandleDriftBlock(failure);
                    }));

            // Re-check a drift failure that is still pending when buffering starts again.
            _subs.Add(
                isBuffering
                    .Where(isBuffering => isBuffering)
                    .SubCatchLog(_ =>
                    {
                        // Each new buffering session clears the one-shot guard before checking for
                        // a pending failure, so a drift that stopped the previous session can stop
                        // this one too.
                        Interlocked.Exchange(ref _driftBlockInFlight, 0);
                        if (_stationModel.IsSwitchingStation)
                            return;
                        LiveAnalysisDriftFailure? f = _analysisLiveModel.CurrentDriftFailure;
                        if (f is not null) HandleDriftBlock(f);
                    }));
        }
    }

    /// <summary>
    /// Shows the drift failure to the user and stops buffering. Only one drift block runs
    /// until buffering starts again.
    /// </summary>
    private void HandleDriftBlock(LiveAnalysisDriftFailure failure)
    {
        // CompareExchange lets exactly one caller through until the guard is reset when buffering
        // starts; drift notifications that arrive after the first return here.
        if (Interlocked.CompareExchange(ref _driftBlockInFlight, 1, 0) != 0)
            return;

        try
        {
            Log.Model.Warn($"Stopping buffering due to device layout drift. Affected devices: {String.Join(", ", failure.AffectedDevices)}");

            var msg = new TelnoRenDialogMessage(
                failure.Title,
                failure.Message,
                MessageBoxButton.OK,
                TelnoRenDialogsEnum.Error);

            Task.Run(() => Messenger.Default.Send(msg));

            // The stop is not awaited, so this returns before buffering has come down.
            StopBufferingAsync().ForgetAsync();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to stop buffering after device layout drift");
        }
    }

    /// <summary>
    /// Re-runs the pre-buffering check against the current capture-source set and, on a failure,
    /// emits a popup and stops buffering. Does nothing once the model is disposed.
    /// </summary>
    private void RevalidateBufferingSetup()
    {
        if (_isDisposed)
            return;

        try
        {
            _canStartBufferingService?.PreBufferingCheck(_captureSources.Items.ToList());
        }
        catch (CaptureSetupValidationException block)
        {
            var msg = new TelnoRenDialogMessage(
                block.GetShortTitle(),
                block.GetFriendlyExplanation(),
                MessageBoxButton.OK,
                TelnoRenDialogsEnum.Warning);

            Task.Run(() => Messenger.Default.Send(msg));

            // The popup is sent first and the stop is started without waiting for it.
            StopBufferingOnInvalidSetup($"the device setup no longer matches the active layout");
        }
        catch (CaptureModelExceptionType em)
            when (em.ExceptionType == CaptureModelExceptionTypeEnum.NoDataSources)
        {
            Log.Model.Info("All capture devices disconnected during buffering");

            var msg = new TelnoRenDialogMessage(
                "No Capture Devices",
                "All capture devices have been disconnected. Please reconnect a device to continue.",
                MessageBoxButton.OK,
                TelnoRenDialogsEnum.Warning);

            Task.Run(() => Messenger.Default.Send(msg));

            StopBufferingOnInvalidSetup($"all capture devices disconnected");
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Logs the reason and starts a stop without awaiting it; only an exception thrown
    /// synchronously by StopBufferingAsync reaches the catch.
    /// </summary>
    private void StopBufferingOnInvalidSetup(string reason)
    {
        try
        {
            Log.Model.Warn($"Stopping buffering because {reason}");
            StopBufferingAsync().ForgetAsync();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to stop buffering after the capture setup became invalid");
        }
    }

    #endregion

    #region METHODS

    #endregion

    #region ICaptureModel

    #region PROPERTIES

    /// <summary>
    /// Exposes the mirror list directly; each item's state is read by the model outside any lock.
    /// </summary>
    public IObservableList<ICaptureModelSource> CaptureSources => _captureSources;

    /// <summary>
    /// Copies under _syncRoot so the copy cannot interleave with the locked add and remove
    /// handlers; callers then iterate the copy outside the lock.
    /// </summary>
    private List<ICaptureModelSource> GetCaptureSourcesSnapshot()
    {
        lock (_syncRoot)
        {
            return _captureSources.Items.ToList();
        }
    }

    public IPrecisionClockFactory ClockFactory { get; }
    public INonBlockingObservable<CaptureModelState> CurrentState { get; }

    /// <summary>
    /// Switch drops the previous session's stream when a start pushes a new one, so subscribers
    /// never see two sessions at once.
    /// </summary>
    public IObservable<double> FillBufferProgress =>
        _fillBufferProgress.Switch();

    public IObservable<TimeSpan> FillBufferDurationRemaining =>
        _fillBufferDurationRemaining.Switch();

    public IQualisysRtClientModel QualisysRtClientModel => _qualisysRtClientModel;

    /// <summary>
    /// Drains the parked set under the lock and starts the enabled sources that are still in the
    /// list outside it. A source whose state is not Buffering or FullBufferReached at that moment
    /// goes back into the set through OnCaptureSourceAddedAsync.
    /// </summary>
    private void StartSourcesAddedBeforeBufferingCommitted()
    {
        List<ICaptureModelSource> pendingSources;
        lock (_syncRoot)
        {
            pendingSources = _addedBeforeBufferingCommitted
                .Where(v => v.IsEnabled && _captureSources.Items.Contains(v))
                .ToList();
            _addedBeforeBufferingCommitted.Clear();
        }

        foreach (var captureSource in pendingSources)
            OnCaptureSourceAddedAsync(captureSource).ForgetAsync();
    }

    /// <summary>
    /// Clears the source's failure-notice state and parked entry, then stops it if it still reports
    /// buffering. A disposal race is ignored and any other failure is logged, so a removal never
    /// throws.
    /// </summary>
    private async Task OnCaptureSourceRemovedAsync(ICaptureModelSource v)
    {
        _addedCameraStartFailures.Removed(v);

        lock (_syncRoot)
        {
            _addedBeforeBufferingCommitted.Remove(v);
        }

        try
        {
            if (v is ICaptureModelSourceBuffering { IsBuffering: true })
            {
                Log.Model.Info($"Attempting to stop buffering for disconnected device: {v}");
                await v.StopBufferingAsync();
            }
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception exception)
        {
            Log.Model.Error(exception, $"Failed to stop buffering for removed capture source ({v.Name})");
        }
    }

    /// <summary>
    /// A source added while buffering is started at once and then signals _addedSourceStarted,
    /// which triggers the throttled revalidation; an enabled source added at another time is parked
    /// until the next start commits. ShouldTell on the attempt token gates each failure dialog.
    /// </summary>
    private async Task OnCaptureSourceAddedAsync(ICaptureModelSource v)
    {
        AddedCameraStartFailureNotices.Attempt attempt = _addedCameraStartFailures.Begin(v);

        try
        {
            if (_stateMachine.CurrentState is CaptureModelState.Buffering or CaptureModelState.FullBufferReached)
            {
                Log.Model.Info($"Attempting to start buffering for connected device: {v}");
                // Started with the default token, so a stop does not cancel it; a stop instead
                // reaches the source through the teardown's StopBufferingAsync.
                await v.StartBufferingAsync(default);
                _addedCameraStartFailures.Started(attempt);
                _addedSourceStarted.OnNext(Unit.Default);
            }
            else if (v.IsEnabled)
            {
                lock (_syncRoot)
                {
                    _addedBeforeBufferingCommitted.Add(v);
                }
            }
        }
        catch (VideoException e) when (IsCameraStartFailure(e))
        {
            Log.Model.Info(e, "Failed to start camera");
            // Device-lost and lost-connection errors count as start failures but are only logged
            // on this path.
            if (e.ErrorType is not (VideoErrorEnum.DeviceLost or VideoErrorEnum.LostConnection) && _addedCameraStartFailures.ShouldTell(attempt))
            {
                SendBufferingStartFailureDialog(e);
            }
        }
        catch (VideoException e) when (e.ErrorType is VideoErrorEnum.CameraNotFound or VideoErrorEnum.CouldNotConnectToVideoSource)
        {
            Log.Model.Info(e, $"Camera left before it opened ({v.Name})");
        }
        catch (PressurePadNotInitializedException e)
        {
            Log.Model.Warn(e, $"Could not start buffering for added capture source ({v.Name})");
        }
        catch (PressurePadConnectNoReplyException e)
        {
            Log.Model.Warn(e, $"Could not start buffering for added capture source ({v.Name})");
            if (_addedCameraStartFailures.ShouldTell(attempt))
            {
                SendBufferingStartFailureDialog(e);
            }
        }
        catch (AudioTriggerDeviceException e)
        {
            Log.Model.Warn(e, $"Failed to start buffering for added capture source ({v.Name})");
            if (_addedCameraStartFailures.ShouldTell(attempt))
            {
                Messenger.Default.Send(CreateMicrophoneFailedDialog());
            }
        }
        catch (OperationCanceledException)
        {
            Log.Model.Info($"Start of added capture source ({v.Name}) was cancelled");
        }
        catch (Exception e)
        {
            Log.Model.Error(e, $"Failed to start buffering for added capture source ({v.Name})");
        }
    }

    /// <summary>
    /// Returns at once after an earlier call has finished. Under the lock it bumps the teardown
    /// generation so any start or restart in flight abandons, releases tokens and GC modes, ends
    /// every subscription, and disposes the sources, clock factory, clock and progress subjects.
    /// The executor close and the distribution resume run after the lock is released.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        bool dropDistributionSuppress = false;

        lock (_syncRoot)
        {
            try
            {
                _bufferingTeardownGeneration++;
                _bufferingCts?.Dispose();
                _bufferingCts = null;
                _bufferingGCMode?.Dispose();
                _bufferingGCMode = null;
                _captureGCMode?.Dispose();
                _captureGCMode = null;

                // Ending the subscriptions first keeps the reactive handlers from acting on
                // sources disposed below; the removal handler still runs for each remaining source
                // because of invokeOnUnsubscribe.
                _subs.Dispose();

                _addedSourceStarted.OnCompleted();
                // The held suppress is released after the lock, pairing it with the
                // SuppressDistribution made when capture became active; the constructor's suppress
                // handler returns early once disposed, so it cannot pair it too.
                if (_distributionSuppressed)
                {
                    _distributionSuppressed = false;
                    dropDistributionSuppress = true;
                }

                // Snapshot the sources before disposing each one.
                foreach (ICaptureModelSource captureSource in _captureSources.Items.ToArray())
                {
                    captureSource?.Dispose();
                }
                _captureSources.Dispose();

                ClockFactory.Dispose();
                _clock?.Dispose();
                _fillBufferProgress.Dispose();
                _fillBufferDurationRemaining.Dispose();
            }
            finally
            {
                // Set in finally so that a failure part-way through still marks the model
                // disposed.
                _isDisposed = true;
            }
        }

        _captureSourcesProvider.CloseHardwareExecutor();
        if (dropDistributionSuppress) _plateDistributionCoordinator?.ResumeDistribution();
    }

    // Buffering starts are serialized by _startBufferingLock, so a start that arrives while an
    // earlier one runs waits for it and then proceeds against the resulting state.
    public async Task StartBufferingAsync()
    {
        using (await TakeStartBufferingLockAsync("starting buffering"))
        {
            // Read under the lock so that a Dispose which ran while this call waited for the start
            // lock is seen.
            bool isDisposed;
            lock (_syncRoot)
            {
                isDisposed = _isDisposed;
            }

            if (isDisposed)
            {
                Log.Model.Debug("Buffering start skipped: the capture model was disposed while the start waited");
                return;
            }

            await StartBufferingHoldingLockAsync();
        }
    }

    // Waiting out an earlier start is a normal path, so only the wait is logged.
    private Task<IDisposable> TakeStartBufferingLockAsync(string purpose)
    {
        // Converting the lock wait to a Task lets its completion be checked before it is awaited;
        // the caller disposes the returned handle to release the lock.
        var lockTask = _startBufferingLock.LockAsync().AsTask();
        if (!lockTask.IsCompleted)
        {
            Log.Model.Info($"Waiting for an earlier buffering start to finish before {purpose}");
        }
        return lockTask;
    }

    /// <summary>
    /// Must run with _startBufferingLock held. Checks the setup, fires StartBuffering and confirms
    /// the machine reached Buffering or FullBufferReached, then either starts parked sources or
    /// runs a stop that arrived after the last cancellation check. Failures show a dialog where one
    /// applies, stop every source and rethrow; a superseded or cancelled start returns normally.
    /// </summary>
    private async Task StartBufferingHoldingLockAsync()
    {
        // Capture the version before FireAsync: a change landing mid-start bumps the version past
        // this value, so the next change cannot be taken for parity with a session this start built.
        if (_stateMachine.CurrentState == CaptureModelState.Stopped)
        {
            // A start from Buffering or FullBufferReached leaves the recorded version alone,
            // because that session was built earlier.
            _bufferingParametersVersion = Volatile.Read(in _captureParametersVersion);
        }

        try
        {
            // A validation failure is shown as an error dialog and rethrown as ConfigurationError
            // before the state machine is touched.
            _canStartBufferingService?.PreBufferingCheck(GetCaptureSourcesSnapshot());
        }
        catch (CaptureSetupValidationException e)
        {
            TelnoRenDialogMessage msg = new TelnoRenDialogMessage(
                e.GetShortTitle(),
                e.GetFriendlyExplanation(),
                MessageBoxButton.OK,
                TelnoRenDialogsEnum.Error);

            Messenger.Default.Send(msg);
            throw new CaptureModelExceptionType(e, CaptureModelExceptionTypeEnum.ConfigurationError, null);
        }
        catch (ObjectDisposedException) when (Volatile.Read(in _isDisposed))
        {
            // The pre-buffering check can touch hardware that Dispose has already torn down.
            Log.Model.Debug("Buffering start skipped: the capture model was disposed during the pre-buffering check");
            return;
        }

        // Set when a stop arrived while the start was committing; the stop then runs after the try.
        bool stopAfterCommit = false;
        try
        {
            // A rejected or cancelled start can leave the state machine in Stopped; report that
            // as a failure instead of telling the caller the start succeeded.
            await _stateMachine.FireAsync(CaptureModelTrigger.StartBuffering);
            if (_stateMachine.CurrentState is not
                (CaptureModelState.Buffering or CaptureModelState.FullBufferReached))
            {
                throw new CaptureModelExceptionType(
                    CaptureModelExceptionTypeEnum.FailedToStartBuffering,
                    $"Failed to transition to buffering state, current state is {_stateMachine.CurrentState}");
            }

            // The deferred stop runs only when one was requested and no teardown is already
            // running. Both markers are cleared so that a later stop cancels normally.
            lock (_syncRoot)
            {
                stopAfterCommit = _stopRequestedPastLastCheck && _bufferingTeardownInFlight == 0;
                _stopRequestedPastLastCheck = false;
                _startPastLastCheck = null;
            }

            // Parked sources are skipped when this start is about to be stopped anyway.
            if (!stopAfterCommit)
                StartSourcesAddedBeforeBufferingCommitted();
        }
        catch (StartSupersededException sse)
        {
            // StartSupersededException derives from OperationCanceledException, so it is caught
            // first; it is thrown before the handler does any work, so no sources need stopping.
            Log.General.Info(sse, "Start superseded by a concurrent transition");
        }
        catch (OperationCanceledException e)
        {
            Log.General.Info(e, "Canceled");
            // A cancelled start stops every source, including any that started before the cancel,
            // and returns without throwing.
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
        }
        catch (AudioTriggerDeviceException e)
        {
            Log.General.Warn(e, "Failed");
            Messenger.Default.Send(CreateMicrophoneFailedDialog());
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }
        catch (CaptureModelExceptionType s) when (s.ExceptionType == CaptureModelExceptionTypeEnum.DeviceBusy)
        {
            Log.Model.Warn(s, "A sensor needed for capture is in use elsewhere");
            var msg = new TelnoRenDialogMessage(
                s.GetShortTitle(),
                s.GetFriendlyExplanation(),
                MessageBoxButton.OK,
                TelnoRenDialogsEnum.Error);
            Messenger.Default.Send(msg);
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }
        catch (CaptureModelExceptionType)
        {
            // Other model exceptions, including the state check above, propagate without a dialog
            // and without stopping the sources.
            throw;
        }
        catch (PressurePadNotInitializedException e)
        {
            Log.Model.Warn(e, "Could not start buffering since the pressure pad could not be opened");
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }
        catch (PressurePadConnectNoReplyException e)
        {
            Log.Model.Warn(e, "Could not start buffering since the pressure pad did not answer on connect");
            SendBufferingStartFailureDialog(e);
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }
        catch (CalibrationCouldNotStartException e)
        {
            Log.Model.Warn(e, "Could not start buffering since calibration failed");
            SendBufferingStartFailureDialog(e);
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }
        catch (VideoException e) when (IsCameraStartFailure(e))
        {
            SendBufferingStartFailureDialog(e);
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }
        catch (Exception e)
        {
            // Exceptions not matched above are turned into a user message by
            // CaptureStartFailureReporter before the sources are stopped.
            CaptureStartFailureReporter.Report(e, msg => Messenger.Default.Send(msg));
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            throw;
        }

        // The deferred stop runs after the try, so its failure is logged instead of being handled
        // as a start failure.
        if (stopAfterCommit)
        {
            try
            {
                Log.Model.Info("Stopping buffering for a stop that arrived while the start committed");
                await StopBufferingAsync();
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Stopping buffering for a stop that arrived while the start committed failed");
            }
        }
    }

    // Fire and forget: the restart waits for the start lock, and its failures are logged.
    private void RestartBufferingForNewCaptureParametersWithoutWaiting()
    {
        _ = RestartBufferingForNewCaptureParametersLoggingFailuresAsync().ConfigureAwait(false);
    }

    private async Task RestartBufferingForNewCaptureParametersLoggingFailuresAsync()
    {
        try
        {
            await RestartBufferingForNewCaptureParametersAsync();
        }
        catch (Exception e)
        {
            try
            {
                // A failure is logged and swallowed here, because nothing awaits this task.
                Log.Model.Error(e, "Restarting buffering for new capture parameters failed unexpectedly");
            }
            catch (Exception)
            {
                // The fire-and-forget restart must never take the app down.
            }
        }
    }

    // Coalesces a second change arriving while this restart waits out an earlier start, and
    // drops the work when buffering has already come down by the time the lock is held.
    private async Task RestartBufferingForNewCaptureParametersAsync()
    {
        using (await TakeStartBufferingLockAsync("restarting buffering for new capture parameters"))
        {
            // A parameter change while stopped needs no restart, because the next start from
            // Stopped records the current version.
            if (_isDisposed
                || _stateMachine.CurrentState is not (CaptureModelState.Buffering or CaptureModelState.FullBufferReached))
            {
                return;
            }

            lock (_syncRoot)
            {
                // A teardown that is already running will leave the model Stopped, so restarting
                // would fight it.
                if (_bufferingTeardownInFlight > 0)
                {
                    Log.Model.Info("Buffering is being stopped; not restarting for new capture parameters");
                    return;
                }
            }

            // Equal versions mean the current session already started with these parameters. For
            // example, with 3 recorded, a change to 4 queues restart A and a change to 5 queues
            // restart B; if 5 lands before A's start records the version, A records 5 and B
            // returns here.
            if (_bufferingParametersVersion == Volatile.Read(in _captureParametersVersion))
            {
                Log.Model.Info("Buffering already started with the current capture parameters; not restarting");
                return;
            }

            await RestartBufferingHoldingLockAsync();
        }
    }

    /// <summary>
    /// Stops and then starts with the lock held, so no other start interleaves. A failed stop skips
    /// the start; start failures that StartBufferingHoldingLockAsync handles itself are logged as
    /// warnings, others as errors, and neither is rethrown.
    /// </summary>
    private async Task RestartBufferingHoldingLockAsync()
    {
        try
        {
            await StopBufferingAsync();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Stopping buffering for new capture parameters failed; not starting again");
            return;
        }

        try
        {
            await StartBufferingHoldingLockAsync();
        }
        catch (Exception ex) when (IsBufferingStartFailureHandledWithoutError(ex))
        {
            Log.Model.Warn(ex, "Restarting buffering for new capture parameters failed; capture is stopped");
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Restarting buffering for new capture parameters failed");
        }
    }

    /// <summary>
    /// A parameter restart queued during the take returns without acting, because it only acts in
    /// Buffering or FullBufferReached. A version change seen between the two reads is therefore
    /// queued again once the after-take restart is done.
    /// </summary>
    public async Task CaptureFinishedAsync()
    {
        int parametersVersion = Volatile.Read(in _captureParametersVersion);
        await RestartBufferingAfterTakeAsync();
        if (parametersVersion != Volatile.Read(in _captureParametersVersion))
        {
            RestartBufferingForNewCaptureParametersWithoutWaiting();
        }
    }

    // Restarts buffering after a take and retries once; a failure a retry cannot cure, or a
    // second failure, stops capture and tells the user.
    private async Task RestartBufferingAfterTakeAsync()
    {
        int observedTeardownGeneration;
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                Log.Model.Debug("Restart after a take skipped: the capture model is disposed");
                return;
            }
            // The generation recorded here tells the retry below whether a stop tore buffering
            // down in between.
            observedTeardownGeneration = _bufferingTeardownGeneration;
        }

        // The eligibility check runs before every attempt; a blocked setup stops capture instead
        // of restarting it.
        if (await StopIfRestartAfterTakeIsBlockedAsync())
            return;

        Exception? firstFailure = await TryRestartBufferingAfterTakeAsync();
        if (firstFailure is null)
            return;

        if (Volatile.Read(in _isDisposed))
        {
            Log.Model.Debug(firstFailure, "Restart after a take abandoned: the capture model was disposed during the attempt");
            return;
        }

        // If the machine has already left CaptureRunning, for example because a stop ran, nothing
        // more is done.
        if (_stateMachine.CurrentState != CaptureModelState.CaptureRunning)
            return;

        bool retryCannotHelp = firstFailure is CalibrationCouldNotStartException
                or PressurePadNotInitializedException
                or PressurePadConnectNoReplyException
            || firstFailure is CaptureModelExceptionType { ExceptionType: CaptureModelExceptionTypeEnum.DeviceBusy }
            || firstFailure is VideoException { ErrorType: VideoErrorEnum.DeviceLost or VideoErrorEnum.LostConnection };

        if (retryCannotHelp)
        {
            Log.Model.Warn(firstFailure, "Restarting buffering after a take failed; stopping capture without a retry");
            try
            {
                SendBufferingStartFailureDialog(firstFailure);
            }
            catch (Exception e)
            {
                Log.Model.Error(e, "Could not show the dialog for a failed restart after a take");
            }
            // StopBuffering from CaptureRunning enters Stopped and runs the teardown.
            await _stateMachine.FireAsync(CaptureModelTrigger.StopBuffering);
            return;
        }

        Log.Model.Warn(firstFailure, "Restarting buffering after a take failed; retrying once");
        try
        {
            // The sources are stopped before the retry so that RestartBuffering starts each one
            // afresh; a failure here is logged and the retry goes ahead.
            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Stopping the capture sources before the retry failed; retrying anyway");
        }

        // Checked under the lock: a stop during the first attempt or during the source stop above
        // either moved the state or bumped the generation, and either one ends the retry.
        lock (_syncRoot)
        {
            if (_stateMachine.CurrentState != CaptureModelState.CaptureRunning
                || _bufferingTeardownGeneration != observedTeardownGeneration)
            {
                return;
            }
        }

        if (await StopIfRestartAfterTakeIsBlockedAsync())
            return;

        Exception? secondFailure = await TryRestartBufferingAfterTakeAsync();
        if (secondFailure is null || _stateMachine.CurrentState != CaptureModelState.CaptureRunning)
            return;

        if (Volatile.Read(in _isDisposed))
        {
            Log.Model.Debug(secondFailure, "Restart after a take abandoned: the capture model was disposed during the retry");
            return;
        }

        Log.Model.Warn(secondFailure, "Restarting buffering after a take failed twice; stopping capture");
        SendBufferingStartFailureDialog(secondFailure);
        await _stateMachine.FireAsync(CaptureModelTrigger.StopBuffering);
    }

    /// <summary>
    /// Fires RestartBuffering and, when it succeeds, starts sources that were parked during the
    /// take. Cancellation, including a superseded start, counts as success so the caller neither
    /// retries nor stops; any other exception is returned instead of thrown.
    /// </summary>
    private async Task<Exception?> TryRestartBufferingAfterTakeAsync()
    {
        try
        {
            await _stateMachine.FireAsync(CaptureModelTrigger.RestartBuffering);
            StartSourcesAddedBeforeBufferingCommitted();
            return null;
        }
        catch (OperationCanceledException e)
        {
            Log.General.Info(e, "Capture-finished restart was cancelled by a concurrent stop or a newer start");
            return null;
        }
        catch (Exception e)
        {
            return e;
        }
    }

    /// <summary>
    /// Returns true when the caller must not restart, because eligibility failed or the model was
    /// disposed. On a block or an unexpected check failure it shows a popup and fires StopBuffering
    /// if capture is still running. Returns false without checking when there is no service or the
    /// state is not CaptureRunning.
    /// </summary>
    private async Task<bool> StopIfRestartAfterTakeIsBlockedAsync()
    {
        if (_canStartBufferingService is null || _stateMachine.CurrentState != CaptureModelState.CaptureRunning)
            return false;

        CaptureSetupValidationException? block;
        try
        {
            _canStartBufferingService.CheckCaptureEligibility();
            return false;
        }
        catch (CaptureSetupValidationException e)
        {
            Log.Model.Warn(e, "Capture is blocked after a take; stopping instead of restarting buffering");
            block = e;
        }
        catch (ObjectDisposedException) when (Volatile.Read(in _isDisposed))
        {
            Log.Model.Debug("Restart after a take skipped: the capture model was disposed during the eligibility check");
            return true;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "The capture eligibility check failed after a take; stopping instead of restarting buffering");
            block = null;
        }

        try
        {
            SendRestartBlockedPopup(block);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Could not show the popup for a blocked restart after a take");
        }

        if (_stateMachine.CurrentState == CaptureModelState.CaptureRunning)
        {
            await _stateMachine.FireAsync(CaptureModelTrigger.StopBuffering);
        }

        return true;
    }

    /// <summary>
    /// Uses the explainer's texts when there is no validation exception, and fixed English texts
    /// when building the localized text throws.
    /// </summary>
    private static void SendRestartBlockedPopup(CaptureSetupValidationException? block)
    {
        string title;
        string message;
        try
        {
            title = block?.GetShortTitle() ?? CaptureBlockReasonExplainer.Title;
            message = block?.GetFriendlyExplanation() ?? CaptureBlockReasonExplainer.CheckFailed;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Could not localize the popup for a blocked restart after a take");
            title = "Can't start capture yet";
            message = block?.Message
                      ?? "We could not verify your sensor plate setup. Check that your plates are connected, then try again.";
        }

        Messenger.Default.Send(new TelnoRenDialogMessage(
            title,
            message,
            MessageBoxButton.OK,
            TelnoRenDialogsEnum.Error));
    }

    /// <summary>
    /// True for start failures that StartBufferingHoldingLockAsync reports itself or needs no
    /// dialog for; the parameter restart logs these as warnings instead of errors.
    /// </summary>
    private static bool IsBufferingStartFailureHandledWithoutError(Exception e) =>
        e is CalibrationCouldNotStartException
            or PressurePadNotInitializedException
            or PressurePadConnectNoReplyException
            or AudioTriggerDeviceException
            || e is VideoException v && IsCameraStartFailure(v)
            || e is CaptureModelExceptionType
            {
                ExceptionType: CaptureModelExceptionTypeEnum.ConfigurationError or CaptureModelExceptionTypeEnum.DeviceBusy
            };

    /// <summary>
    /// Error types treated as a camera failing to start. DeviceLost and LostConnection are
    /// included, so both start paths stop the sources for them.
    /// </summary>
    private static bool IsCameraStartFailure(VideoException e) =>
        e.ErrorType is
            VideoErrorEnum.StreamerStartFailedException or VideoErrorEnum.DeviceStart or
            VideoErrorEnum.StreamerOpenFailedException or VideoErrorEnum.DeviceOpen or
            VideoErrorEnum.DeviceLost or VideoErrorEnum.LostConnection;

    /// <summary>
    /// Turns a start failure into one dialog, chosen by exception type, or no dialog for an
    /// uninitialized pressure pad.
    /// </summary>
    private static void SendBufferingStartFailureDialog(Exception e)
    {
        if (e is PressurePadNotInitializedException)
        {
            // No dialog for a pressure pad that could not be opened.
            return;
        }
        switch (e)
        {
            case VideoException v when IsCameraStartFailure(v):
                // Lost-device errors use VideoError's friendly text; other camera start failures
                // show the exception message.
                string explanation = v.ErrorType is VideoErrorEnum.DeviceLost or VideoErrorEnum.LostConnection
                    ? new VideoError(v).FriendlyExplanation
                    : v.Message;
                Messenger.Default.Send(new TelnoRenDialogMessage(
                    "Failed to start camera",
                    explanation,
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.Error));
                break;
            case PressurePadConnectNoReplyException:
                Messenger.Default.Send(new TelnoRenDialogMessage(
                    CaptureStartFailureExplainer.Title,
                    CaptureStartFailureExplainer.DescribePressurePadNoReply(),
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.Error));
                break;
            case CalibrationCouldNotStartException c:
                Messenger.Default.Send(CreateCalibrationFailureDialog(c));
                break;
            case CaptureModelExceptionType busy when busy.ExceptionType == CaptureModelExceptionTypeEnum.DeviceBusy:
                Messenger.Default.Send(new TelnoRenDialogMessage(
                    busy.GetShortTitle(),
                    busy.GetFriendlyExplanation(),
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.Error));
                break;
            default:
                CaptureStartFailureReporter.Report(e, msg => Messenger.Default.Send(msg));
                break;
        }
    }

    /// <summary>
    /// Looks up the title and body by key, passing the English texts as the second argument.
    /// </summary>
    private static TelnoRenDialogMessage CreateMicrophoneFailedDialog() =>
        new TelnoRenDialogMessage(
            Interfaces.Platform.Loc.Service.GetString(MicrophoneFailedTitleKey, "Microphone failed"),
            Interfaces.Platform.Loc.Service.GetString(MicrophoneFailedBodyKey, MicrophoneFailedBodyEnglish),
            MessageBoxButton.OK,
            TelnoRenDialogsEnum.Error);

    internal const string MicrophoneFailedTitleKey = "Capture.MicrophoneFailed.Title";
    internal const string MicrophoneFailedBodyKey = "Capture.MicrophoneFailed.Body";
    internal const string MicrophoneFailedBodyEnglish =
        "The selected microphone does not work. Unplug it and plug it in again, or select a different microphone (or none) in settings.";

    /// <summary>
    /// Plate-specific calibration failures get a text from CalibrationFailureText when TryDescribe
    /// succeeds; when it returns false or throws, the generic calibration text is used.
    /// </summary>
    private static TelnoRenDialogMessage CreateCalibrationFailureDialog(
        CalibrationCouldNotStartException e)
    {
        if (e is CalibrationFailedOnPlateException cfop)
        {
            try
            {
                if (Collect.CalibrationFailureText.TryDescribe(cfop.Reason, cfop.Results, Interfaces.Platform.Loc.Service.GetString, out string title, out string message))
                    return new TelnoRenDialogMessage(
                        title,
                        message,
                        MessageBoxButton.OK,
                        TelnoRenDialogsEnum.Error);
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "Could not build the calibration failure text; showing the generic text");
            }
        }
        return new TelnoRenDialogMessage(
            "Could not start capturing",
            "Automatic calibration of force plates failed, please go to settings and run calibration manually",
            MessageBoxButton.OK,
            TelnoRenDialogsEnum.Error);
    }

    /// <summary>
    /// Returns null when no trigger time is available, when the time fails the validity check, or
    /// when the machine rejects StartCapture; otherwise it returns the interval computed from the
    /// same trigger time. _clock is set by the first buffering start, so before that a null
    /// argument yields null.
    /// </summary>
    public async Task<CaptureDataInterval?> TryStartCaptureAsync(TimeSpan? triggerTime)
    {
        triggerTime ??= _clock?.Value.GetTimeSpan();
        if (triggerTime is null)
        {
            Log.Model.Warn($"Not starting capture, {nameof(triggerTime)} is null");
            return null;
        }

        // Drop a trigger point that lies outside the valid range.
        if (!CaptureTimingModel.IsValidTriggerPoint(triggerTime.Value))
        {
            Log.Model.Warn($"Skipping capture: invalid trigger point {triggerTime.Value}");
            return null;
        }

        // Computed from the trigger time before firing, and returned unchanged once the transition
        // succeeds.
        var dataInterval = _captureTimingModel.GetCaptureTimeInterval(triggerTime.Value);
        var captureDataInterval = new CaptureDataInterval(dataInterval, triggerTime.Value);

        try
        {
            // Other exceptions from the transition, such as NotEnoughData, propagate to the
            // caller.
            await _stateMachine.FireAsync(_startCaptureTrigger, triggerTime.Value).ConfigureAwait(false);
        }
        catch (CaptureModelStartCaptureNotAllowed)
        {
            return null;
        }

        Log.Model.Info($"Starting capture. TriggerTime: {triggerTime.Value}, CaptureInterval: {captureDataInterval.CaptureTimeInterval}");
        return captureDataInterval;
    }

    /// <summary>
    /// Sends the external trigger only when it is enabled in settings; when disconnected, a single
    /// reconnect is attempted, and if it fails the trigger is skipped without further logging.
    /// </summary>
    private void AttemptQualisysTrigger()
    {
        if (_settingsModel.Hardware.QualisysTrackManager.IsEnabled)
        {
            if (!_qualisysRtClientModel.IsConnected())
            {
                Log.Model.Info($"Attempting to reconnect to QualisysTM Server.");
                if (!_qualisysRtClientModel.ConnectAndTakeControl())
                {
                    return;
                }
            }

            _qualisysRtClientModel.SendTrigger();
        }
    }

    // Only force plates and pressure pads have a buffer that may not have started yet;
    // every other source counts as started.
    private static bool HasStartedBuffer(ICaptureModelSource source) => source switch
    {
        CaptureModelSourceForcePlate f => f.Buffer is not null,
        CaptureModelSourcePressurePad p => p.Buffer is not null,
        _ => true,
    };

    /// <summary>
    /// Stops live analysis and starts it again on the enabled sources whose buffers exist, all
    /// under _syncRoot so the source set cannot change mid-build. Sources the factory cannot map
    /// are dropped by WhereNotNull.
    /// </summary>
    private void RestartAnalysisLiveModel()
    {
        // A call after Dispose is a no-op.
        lock (_syncRoot)
        {
            if (_isDisposed)
                return;

            _analysisLiveModel?.Stop();

            List<IAnalysisLiveSource> liveSources = _captureSources.Items
                .Where(v => v.IsEnabled)
                .Where(HasStartedBuffer)
                .Select(AnalysisLiveSourceFromCaptureSourceFactory.Create)
                .WhereNotNull()
                .ToList();

            _analysisLiveModel?.Start(liveSources);

            Log.Model.Info($"Restarted live analysis for the current capture-source set");
        }
    }

    /// <summary>
    /// In Stopped with a token source present, a start from Stopped is in flight. If that start has
    /// passed its last cancellation check, the stop is recorded and the start runs it after
    /// committing. Otherwise the token source is disposed and cleared, which the start later
    /// detects, and the StopBuffering fired afterwards is ignored while the machine is still
    /// Stopped.
    /// </summary>
    public Task StopBufferingAsync()
    {
        lock (_syncRoot)
        {
            if (_stateMachine.CurrentState is CaptureModelState.Stopped && _bufferingCts is not null)
            {
                if (_bufferingCts == _startPastLastCheck)
                {
                    // The start is past its last cancellation check; remember the stop so the
                    // start stops buffering itself once it has committed.
                    Log.Model.Info("Stop requested while a start commits; stopping once it has committed");
                    _stopRequestedPastLastCheck = true;
                    return Task.CompletedTask;
                }

                Log.Model.Info("Stop requested while a start from Stopped is in flight; cancelling the start");
                _bufferingCts.Dispose();
                _bufferingCts = null;
            }
        }

        return _stateMachine.FireAsync(CaptureModelTrigger.StopBuffering);
    }

    #endregion

    #endregion

    #region METHODS

    /// <summary>
    /// Refreshes each enabled interval source's data for the check interval, updates the problem
    /// heuristics of every source including disabled ones, and throws NotEnoughData for the first
    /// enabled interval source without full coverage.
    /// </summary>
    private void AssertHasDataForInterval(TimeSpan triggerTime)
    {
        var interval = _captureTimingModel.GetCheckDataInterval(triggerTime);

        foreach (var captureSource in GetCaptureSourcesSnapshot())
        {
            if (captureSource.IsEnabled)
            {
                if (captureSource is ICaptureModelSourceInterval intervalSource)
                    intervalSource.UpdateAvailableData(interval, triggerTime);
            }

            captureSource.UpdateProblemHeuristics(interval, triggerTime);

            if (captureSource.IsEnabled)
            {
                if (captureSource is ICaptureModelSourceInterval intervalSourceFinal &&
                    !intervalSourceFinal.HasDataForInterval)
                {
                    throw new CaptureModelExceptionType(
                        CaptureModelExceptionTypeEnum.NotEnoughData,
                        $"{intervalSourceFinal.Name} does not have full data for for interval={interval}, triggerTime={triggerTime}, only data for interval {intervalSourceFinal.AvailableDataInterval} is available");
                }
            }
        }
    }

    /// <summary>
    /// One polling result: progress in 0 to 1, remaining fill time, and the trigger to fire;
    /// HandleUpdateAsync sets the trigger in each result it returns.
    /// </summary>
    private record struct CaptureModelUpdate(
        double FillBufferProgress,
        TimeSpan FillBufferDurationRemaining,
        CaptureModelTrigger? Trigger);

    /// <summary>
    /// Updates data and heuristics, then returns true when every interval source has full data;
    /// with no interval sources, All returns true.
    /// </summary>
    private bool UpdateAndCheckHasDataForInterval(
        TimeSpan triggerTime,
        TimeInterval requiredDataInterval,
        ICaptureModelSource[] allCaptureSources,
        ICaptureModelSourceInterval[] intervalCaptureSources)
    {
        foreach (var intervalCaptureSource in intervalCaptureSources)
        {
            intervalCaptureSource.UpdateAvailableData(requiredDataInterval, triggerTime);
        }

        foreach (var captureSource in allCaptureSources)
        {
            captureSource.UpdateProblemHeuristics(requiredDataInterval, triggerTime);
        }

        // Log which sources aren't ready, only when their number changes
        ICaptureModelSourceInterval[] notReady = intervalCaptureSources.Where(v => !v.HasDataForInterval).ToArray();
        // The not-ready list is logged only when its size changes. For example, sizes 3, 3, 2 log
        // twice; reaching 0 resets the count, so a later 3 logs again.
        if (notReady.Length > 0)
        {
            if (notReady.Length != _lastNotReadyCount)
            {
                _lastNotReadyCount = notReady.Length;
                var notReadyNames = string.Join(", ", notReady.Select(s =>
                {
                    string name = s.Name ?? s.GetType().Name;
                    bool? isBuffering = (s as ICaptureModelSourceBuffering)?.IsBuffering;
                    // The hex hash code tells apart sources that share a name.
                    return $"{name}[{s.GetHashCode():X8}](Buffering={isBuffering}, HasData={s.HasDataForInterval})";
                }));
                Log.Model.Debug($"Sources NOT ready: {notReadyNames}");
            }
        }
        else
        {
            _lastNotReadyCount = 0;
        }

        return intervalCaptureSources.All(v => v.HasDataForInterval);
    }

    /// <summary>
    /// Transition action for StartBuffering from Stopped and RestartBuffering from CaptureRunning.
    /// It enters SustainedLowLatency, creates a clock and token source, claims _bufferingCts unless
    /// a teardown ran or is running, publishes a new progress pipeline, starts all enabled sources
    /// in parallel and starts live analysis. Any exception releases what this call created and
    /// propagates to FireAsync.
    /// </summary>
    private async Task TransitionHandlerStartBuffering(
        Transition<CaptureModelState, CaptureModelTrigger> transition,
        bool isRestart)
    {
        int observedTeardownGeneration;
        IDisposable gcMode;
        lock (_syncRoot)
        {
            // Recorded before any work is done; a later mismatch means a stop's teardown ran after
            // this point.
            observedTeardownGeneration = _bufferingTeardownGeneration;
            if (_isDisposed)
                throw new StartSupersededException("Abandoning a start: the capture model was disposed.");
            // A concurrent stop can move the state machine on while this transition is still
            // queued. Bail before doing any work whose teardown has already run.
            if (_stateMachine.CurrentState != transition.Source)
                throw new StartSupersededException("Abandoning a start whose source state no longer matches the state machine's current state.");

            // The new session starts with fresh failure-notice state, so failures of sources added
            // later can be shown again.
            _addedCameraStartFailures.Reset();

            // Any earlier buffering GC mode is ended before the new one is set, so only one
            // buffering mode is held.
            _bufferingGCMode?.Dispose();

            gcMode = _gcLatencyService.SetLatencyMode(GCLatencyMode.SustainedLowLatency);
            _bufferingGCMode = gcMode;
        }

        AutoCancelCancellationTokenSource? startCts = null;
        Ref<IPrecisionClock>? clockForCleanup = null;
        CancellationTokenSource? linkedCtsForCleanup = null;

        try
        {
            var clock = ClockFactory.CreateClock(false).Own();
            // clockForCleanup holds the new clock until it is stored in _clock, so a failure
            // before that point disposes it.
            clockForCleanup = clock;

            var cancellationToken = new AutoCancelCancellationTokenSource();
            startCts = cancellationToken;
            var startToken = cancellationToken.Token;
            // The progress trigger subscription is bound to the linked source. A failing source
            // start cancels it, and cancelling the start token cancels it too.
            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(startToken);
            linkedCtsForCleanup = cancellationTokenSource;

            bool discardStaleAttempt;
            lock (_syncRoot)
            {
                discardStaleAttempt = _bufferingTeardownGeneration != observedTeardownGeneration
                                      || _bufferingTeardownInFlight > 0;
                if (!discardStaleAttempt)
                {
                    _bufferingCts?.Dispose();
                    _bufferingCts = cancellationToken;
                }
            }

            // A stop ran its teardown while this start was still building, or a stop's teardown
            // is in flight; cancel outside the lock so continuations cannot run while it is held.
            if (discardStaleAttempt)
                await cancellationToken.CancelAsync();
            lock (_syncRoot)
            {
                // Throws when the stale-attempt path above cancelled the token, so a stale start
                // never installs its clock or pipeline.
                startToken.ThrowIfCancellationRequested();

                // The previous session's clock is disposed and ownership of the new one passes to
                // _clock, so the cleanup path no longer disposes it.
                _clock?.Dispose();
                _clock = clock;
                clockForCleanup = null;

                var clockSubject = Observable.Create<Ref<IPrecisionClock>>(o =>
                {
                    // Each subscription gets its own shared reference to the clock, released when
                    // that subscription ends.
                    var shared = clock.Share();
                    o.OnNext(shared);
                    return shared;
                });

                // Tick on a wall-clock interval and evaluate the buffer fill at the clock's time.
                var progress = Observable
                    .CombineLatest(
                        Observable.Interval(_captureTimingModel.SettingsVolatile.BufferingProgressInterval, _schedulers.Default),
                        clockSubject,
                        (_, c) => c)
                    .Select(c => c.Value.GetTimeSpan())
                    .Select(time =>
                    {
                        try
                        {
                            // HandleUpdateAsync returns its result synchronously; an exception is
                            // logged and becomes null, which WhereNotNull drops so the pipeline
                            // keeps ticking.
                            return HandleUpdateAsync(time);
                        }
                        catch (Exception e)
                        {
                            Log.Model.Error(e, "HandleUpdateAsync failed");
                            return null;
                        }
                    })
                    .WhereNotNull()
                    .Publish()
                    .RefCount();

                // Because of Publish().RefCount, the progress, remaining-time and trigger
                // subscribers share one interval timer and one HandleUpdateAsync call per tick.
                _fillBufferProgress.OnNext(progress.Select(v => v.FillBufferProgress));
                _fillBufferDurationRemaining.OnNext(progress.Select(v => v.FillBufferDurationRemaining));

                // Every tick fires FullBufferReached or BufferingReady; Switch follows only the
                // newest fire, and failures are logged so the stream keeps running. The
                // subscription ends when the linked token is cancelled.
                progress
                    .Where(v => v.Trigger.HasValue)
                    .Select(v => Observable.FromAsync(_ => _stateMachine.FireAsync(v.Trigger!.Value))
                        .Catch((Exception e) =>
                        {
                            Log.Model.Error(e, $"State machine transition failed for trigger {v.Trigger!.Value}");
                            return Observable.Empty<Unit>();
                        }))
                    .Switch()
                    .Subscribe(cancellationTokenSource.Token);

                // The running subscription now depends on the linked source, so the cleanup path
                // must no longer dispose it.
                linkedCtsForCleanup = null;
            }

            List<ICaptureModelSource> captureSourcesItems;
            lock (_syncRoot)
            {
                // Snapshot of the enabled sources; this start covers them, so they are removed
                // from the parked set.
                captureSourcesItems = _captureSources.Items.Where(v => v.IsEnabled).ToList();
                _addedBeforeBufferingCommitted.RemoveWhere(captureSourcesItems.Contains);
            }

            Log.Model.Info($"Starting buffering for capture sources: {string.Join(", ", captureSourcesItems.Select(v => v.Name))}");

            // All sources start in parallel. The first failure cancels the linked token so the
            // other starts abort, and WhenAll rethrows the failure. A source's own cancellation is
            // swallowed and checked once afterwards.
            await Task.WhenAll(captureSourcesItems.Select(async v =>
            {
                try
                {
                    await v.StartBufferingAsync(cancellationTokenSource.Token);
                }
                catch (VideoException e) when (IsCameraStartFailure(e))
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Info(e, "Failed to start camera");
                    throw;
                }
                catch (OperationCanceledException)
                {
                }
                catch (CalibrationCouldNotStartException e)
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Warn(e, $"Unable to start buffering for {v.Name}");
                    throw;
                }
                catch (CaptureModelExceptionType e)
                    when (e.ExceptionType == CaptureModelExceptionTypeEnum.DeviceBusy)
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Warn(e, $"Unable to start buffering for {v.Name}");
                    throw;
                }
                catch (AudioTriggerDeviceException e)
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Warn(e, $"Unable to start buffering for {v.Name}");
                    throw;
                }
                catch (PressurePadNotInitializedException e)
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Warn(e, $"Unable to start buffering for {v.Name}");
                    throw;
                }
                catch (PressurePadConnectNoReplyException e)
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Warn(e, $"Unable to start buffering for {v.Name}");
                    throw;
                }
                catch (Exception e)
                {
                    await cancellationTokenSource.CancelAsync();
                    Log.Model.Error(e, $"Unable to start buffering for {v.Name}");
                    throw;
                }
            }));

            // Catches a cancellation that each source swallowed individually, for example from the
            // stale-attempt path or a failing sibling.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            // Only a start from Stopped checks for, and opens, the deferred-stop window.
            if (!isRestart)
            {
                lock (_syncRoot)
                {
                    // Null means StopBufferingAsync cancelled this start while its sources were
                    // starting.
                    if (_bufferingCts is null)
                        throw new OperationCanceledException(
                            "Abandoning a start: a stop cancelled it after its sources started.");
                    // The deferred-stop window opens with no stop recorded.
                    _stopRequestedPastLastCheck = false;
                    // Remembered so StopBufferingAsync can tell that this start is past its last
                    // cancellation check; a newer start that replaced _bufferingCts is not marked.
                    _startPastLastCheck = ReferenceEquals(_bufferingCts, cancellationToken)
                        ? cancellationToken
                        : null;
                }
            }

            // Live analysis gets the started sources whose buffers exist; RestartAnalysisLiveModel
            // later rebuilds the same kind of list from the whole source set.
            _analysisLiveModel?.Start(captureSourcesItems
                .Where(HasStartedBuffer)
                .Select(AnalysisLiveSourceFromCaptureSourceFactory.Create)
                .WhereNotNull()
                .ToList());

            if (isRestart)
            {
                lock (_syncRoot)
                {
                    // A stop committed Stopped while the sources were starting: stop live analysis
                    // unless a newer start owns the session, and abandon the restart.
                    if (_stateMachine.CurrentState == CaptureModelState.Stopped)
                    {
                        if (_bufferingCts is null || _bufferingCts == startCts) _analysisLiveModel?.Stop();
                        throw new OperationCanceledException(
                            "Abandoning a restart: a stop committed Stopped after its sources started.");
                    }
                }
            }
        }
        catch (Exception)
        {
            // Releases only what this call created; fields that a newer start or a stop has
            // already replaced are left alone.
            ReleaseBufferingStartResources(gcMode, startCts, clockForCleanup, linkedCtsForCleanup);
            throw;
        }
    }

    /// <summary>
    /// Each field is cleared only while it still refers to this start's object, so a newer
    /// session's state survives. The clock argument is non-null only when ownership never passed to
    /// _clock.
    /// </summary>
    private void ReleaseBufferingStartResources(
        IDisposable gcMode,
        AutoCancelCancellationTokenSource? startCts,
        Ref<IPrecisionClock>? clock,
        CancellationTokenSource? linkedCts)
    {
        lock (_syncRoot)
        {
            if (startCts is not null)
            {
                if (ReferenceEquals(_bufferingCts, startCts)) _bufferingCts = null;
                if (ReferenceEquals(_startPastLastCheck, startCts)) _startPastLastCheck = null;
                startCts.Dispose();
            }

            linkedCts?.Dispose();

            if (gcMode is not null && ReferenceEquals(_bufferingGCMode, gcMode))
            {
                _bufferingGCMode.Dispose();
                _bufferingGCMode = null;
            }

            if (clock is null) return;
            clock.Value.Dispose();
        }
    }

    /// <summary>
    /// Throws NotEnoughData before doing anything else when coverage is short, then sends the
    /// external trigger, switches to LowLatency GC mode and stops live analysis for the take. The
    /// buffering GC mode stays held.
    /// </summary>
    private void TransitionHandlerStartCapture(TimeSpan triggerTime)
    {
        AssertHasDataForInterval(triggerTime);
        AttemptQualisysTrigger();

        lock (_syncRoot)
        {
            _captureGCMode?.Dispose();
            _captureGCMode = _gcLatencyService.SetLatencyMode(GCLatencyMode.LowLatency);
            _analysisLiveModel?.Stop();
        }
    }

    /// <summary>
    /// Entry action of Stopped. Under the lock it bumps the generation and marks a teardown in
    /// flight, so in-progress starts abandon and parameter restarts back off, then releases tokens
    /// and both GC modes; the sources are stopped outside the lock. Failures are logged, and the
    /// in-flight count is decremented in finally.
    /// </summary>
    private async Task TransitionHandlerStopBufferingAsync()
    {
        try
        {
            lock (_syncRoot)
            {
                _bufferingTeardownGeneration++;
                _bufferingTeardownInFlight++;

                _addedCameraStartFailures.Reset();

                _analysisLiveModel?.Stop();
                // Drops the deferred-stop mark when it belongs to the session being torn down.
                if (ReferenceEquals(_startPastLastCheck, _bufferingCts)) _startPastLastCheck = null;
                _bufferingCts?.Dispose();
                _bufferingCts = null;
                _bufferingGCMode?.Dispose();
                _bufferingGCMode = null;
                _captureGCMode?.Dispose();
                _captureGCMode = null;
            }

            await Task.WhenAll(GetCaptureSourcesSnapshot().Select(v => v.StopBufferingAsync()));
            Log.Model.Debug("Stopped buffering.");
        }
        catch (Exception e)
        {
            Log.Model.Error(e);
        }
        finally
        {
            lock (_syncRoot)
            {
                _bufferingTeardownInFlight--;
            }
        }
    }

    /// <summary>
    /// Returns null outside Buffering and FullBufferReached, so ticks from a pipeline that outlived
    /// its session fire nothing.
    /// </summary>
    private CaptureModelUpdate? HandleUpdateAsync(TimeSpan time)
    {
        var currentState = _stateMachine.CurrentState;
        if (currentState is not (CaptureModelState.Buffering or CaptureModelState.FullBufferReached))
        {
            return null;
        }

        var sources = GetCaptureSourcesSnapshot().Where(v => v.IsEnabled).ToArray();
        var intervalSources = sources.OfType<ICaptureModelSourceInterval>().ToArray();
        var interval = _captureTimingModel.GetCheckDataInterval(time);
        var isBufferAllRequiredData =
            UpdateAndCheckHasDataForInterval(time, interval, sources, intervalSources);

        double progress;
        TimeSpan remaining;

        // Progress and remaining time stay at zero when there are no interval sources or any
        // buffering source has not yet started buffering.
        if (intervalSources.Length == 0 || sources.OfType<ICaptureModelSourceBuffering>().Any(v => !v.IsBuffering))
        {
            progress = 0d;
            remaining = TimeSpan.Zero;
        }
        else
        {
            // The source with the least data limits progress. With a 10 s interval and sources
            // holding 4 s and 7 s, progress is 0.4 and the remaining time is 6 s.
            var availableDataDuration = intervalSources.Min(v => v.AvailableDataInterval?.Duration ?? TimeSpan.Zero);
            progress = availableDataDuration.TotalSeconds / interval.Duration.TotalSeconds;
            progress = progress.Clamp(0, 1);
            // A zero-length interval with no data gives 0/0, which is NaN and is shown as full.
            if (double.IsNaN(progress)) progress = 1.0;

            remaining = (interval.Duration - availableDataDuration).Max(TimeSpan.Zero);
        }

        // The state machine ignores the trigger that matches its current state, so only a change
        // in coverage causes a transition.
        return new CaptureModelUpdate
        {
            FillBufferProgress = progress,
            FillBufferDurationRemaining = remaining,
            Trigger =
                isBufferAllRequiredData
                    ? CaptureModelTrigger.FullBufferReached
                    : CaptureModelTrigger.BufferingReady
        };
    }

    /// <summary>
    /// Derives from OperationCanceledException, so callers that treat cancellation as benign also
    /// accept a superseded start; StartBufferingHoldingLockAsync catches it first so that it is
    /// logged separately.
    /// </summary>
    private sealed class StartSupersededException : OperationCanceledException
    {
        public StartSupersededException(string message) : base(message) { }
    }

    #endregion

    #region EVENTS

    /// <summary>
    /// Its Default scheduler drives the revalidation throttle and the buffering progress interval.
    /// </summary>
    private readonly ISchedulers _schedulers;

    #endregion
}
