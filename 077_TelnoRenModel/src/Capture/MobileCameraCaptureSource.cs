/*
 * Adapts one connected mobile camera into a capture source. It mirrors the video device's enabled,
 * connected and buffering flags as reactive properties and evaluates a fixed set of problem
 * heuristics. For each take it produces a mobile-camera take source, plus a motion-capture take
 * source when motion capture applies. Starting and stopping use two locks: `_syncRoot` is a short
 * lock over the sink lists and in-flight starts, and `_bufferingLock` serialises the device IO. A
 * stop or Dispose cancels every start registered at that moment before it waits for the IO lock.
 * The device start scope in `_startScope` is reference-shared with take sources, and the motion
 * capture service slot is refilled whenever the mocap runtime settings change.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.MobileCamera;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using Nito.AsyncEx;
using ReactiveUI;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Capture.ProblemHeuristic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities;
using CameraAngleEnum = MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum;
using IMotionCaptureService = MelraLin.Video.ML.MotionCapture.IMotionCaptureService;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Its state properties raise change notifications through ReactiveObject, so bindings see updates
/// to HasProblem, BufferingStartTime, AvailableDataInterval and HasDataForInterval when the setters
/// change them.
/// </summary>
public sealed class MobileCameraCaptureSource :
    ReactiveObject, ICaptureModelSourceVideo, ICaptureModelSourceInterval {
    private readonly MobileDevice _device;
    private readonly MobileCameraService _service;
    private readonly IFileStorageService _fileStorageService;
    private readonly ICurrentCaptureParametersModel _currentCaptureParameters;
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly ICaptureSettings _captureSettings;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly IActiveStudentService _activeStudentService;

    /// <summary>
    /// Filled only in the constructor and exposed read-only through `_problemHeuristics`; Dispose
    /// disposes each item and then the list.
    /// </summary>
    private readonly SourceList<ICaptureModelProblemHeuristic> _problemHeuristicsSourceList = new();
    private readonly ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> _problemHeuristics;
    private readonly DisposableGroup _subscriptions = new();

    private readonly VideoFrameDistributor _videoFrameDistributor;

    /// <summary>
    /// Sinks that receive buffered frames; this list object is passed to the device on start and
    /// assigned to the buffer pool by SyncBufferPoolSinks.
    /// </summary>
    private readonly List<IVideoSink> _sinksBuffering = new();
    /// <summary>
    /// Sinks that each mobile-camera take source receives when CreateTakeCaptureSources builds it.
    /// </summary>
    private readonly List<IVideoSink> _sinksEncoding = new();

    // Guards the lists above, `_startsInFlight` and `_startsClosed`, so bookkeeping stays
    // independent of how long device IO takes.
    private readonly Lock _syncRoot = new();
    // Serialises the start/stop device IO. Never used as a condition variable.
    private readonly AsyncLock _bufferingLock = new();
    // Cancellation sources for `StartBufferingAsync` calls currently past admission.
    // Deliberately not tied to `_isBufferingProp`: a start is in flight while its start-up IO runs.
    private readonly List<CancellationTokenSource> _startsInFlight = new();
    private bool _startsClosed; // set true on Dispose under `_syncRoot`; rejects later starts
    /// <summary>
    /// Mirror the video device's flags; before the first value, and after an error stream
    /// completes, they keep their last value (false initially).
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;
    private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;
    private bool _hasProblem;
    /// <summary>
    /// Zero while the device reports buffering and null otherwise; set by the constructor's
    /// IsBuffering subscription.
    /// </summary>
    private TimeSpan? _bufferingStartTime;

    private bool _isDisposed;

    private TimeInterval? _availableDataInterval;
    private bool _hasDataForInterval;
    /// <summary>
    /// Stored by StartBufferingAsync and read by UpdateAvailableData to build the data interval
    /// around the trigger.
    /// </summary>
    private TimeSpan _requiredBeforeTrigger;
    private TimeSpan _requiredAfterTrigger;
    /// <summary>
    /// Owned reference to the current device start scope: replaced on each successful start,
    /// disposed and nulled by StopDeviceAsync, and shared out to take sources through TryShare.
    /// </summary>
    private Ref<IVideoDeviceStartScope>? _startScope;
    // Holds the motion capture service; replaced when the mocap runtime settings change.
    private readonly MotionCaptureServiceSlot _motionCaptureService = new();

    /// <summary>
    /// Validates every dependency and builds the frame distributor and live mocap model, then
    /// subscribes to settings and device flags. MotionCaptureEncodingModel and the service slot are
    /// filled only by the settings subscription, so they stay empty until MocapRuntimeSettings
    /// emits.
    /// </summary>
    public MobileCameraCaptureSource(IVideoDeviceModelDevice videoDevice,
        MobileDevice device,
        MobileCameraService service,
        IFileStorageService fileStorageService,
        ICurrentCaptureParametersModel currentCaptureParameters,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureServiceFactory motionCaptureServiceFactory,
        ISportActivityModel sportActivityModel,
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory,
        ICaptureSettings captureSettings,
        ITakeDataFilesService takeDataFilesService,
        IActiveStudentService activeStudentService)
    {
        VideoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _currentCaptureParameters = currentCaptureParameters ?? throw new ArgumentNullException(nameof(currentCaptureParameters));
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        _takeDataFiles = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        // These two factories are used only during construction and by the settings subscription,
        // so they are null-checked but not stored in fields.
        ArgumentNullException.ThrowIfNull(motionCaptureServiceFactory);
        ArgumentNullException.ThrowIfNull(motionCaptureLiveServiceFactory);

        _videoFrameDistributor = new VideoFrameDistributor(device.DisplayName);
        MotionCaptureLiveModel =
            new MotionCaptureLiveModel(motionCaptureSettingsModel,
                motionCaptureLiveServiceFactory,
                _videoFrameDistributor,
                videoDevice.VideoSource,
                sportActivityModel);

        // Create and bind the current MotionCaptureEncodingModel with the provided IMotionCaptureServiceFactory
        motionCaptureSettingsModel.MocapRuntimeSettings.Subscribe(v =>
        {
            // The person-detect model and batch size come from the emitted settings, while the
            // pose model is always RTMPose_X_F32.
            var service = motionCaptureServiceFactory.CreateMotionCaptureService(
                PersonDetectModelDefinition.FromEnum(v.PersonDetectModel),
                PoseDetectModelDefinition.RTMPose_X_F32,
                v.BatchSize);
            // From now on, later CreateTakeCaptureSources calls share this service, and the
            // encoding model is rebuilt around the same instance.
            _motionCaptureService.Replace(service);
            MotionCaptureEncodingModel = new MelraLin.Video.ML.MotionCapture.MotionCaptureEncodingModel(service);
        }).AddTo(_subscriptions);

        // On an error from the device's value stream, the error is logged and the stream completes
        // empty, so IsBuffering keeps its last value instead of the exception propagating.
        _isBufferingProp = videoDevice.WhenAnyValue(v => v.IsBuffering)
            .Catch((Exception e) =>
            {
                Log.Collect.Error(e,
                    "Error when figuring out whether mobile camera is buffering");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsBuffering);

        // Same error handling as IsBuffering: on an error, IsConnected keeps its last value.
        _isConnectedProp = videoDevice.WhenAnyValue(v => v.IsConnected)
            .Catch((Exception e) =>
            {
                Log.Collect.Error(e,
                    "Error when figuring out whether mobile camera is connected");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsConnected);

        // Same error handling as IsBuffering: on an error, IsEnabled keeps its last value.
        _isEnabledProp = videoDevice.WhenAnyValue(v => v.IsEnabled)
            .Catch((Exception e) =>
            {
                Log.Collect.Error(e,
                    "Error when figuring out whether mobile camera is enabled");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsEnabled);


        // Track buffering state for per-device buffering time calculation
        videoDevice.WhenAnyValue(v => v.IsBuffering).Subscribe(v =>
            BufferingStartTime = v ? TimeSpan.Zero : null).AddTo(_subscriptions);

        // Initialize ProblemHeuristics for mobile camera device
        _problemHeuristicsSourceList.Add(
            new NotConnectedHeuristic(this));

        // Each heuristic receives this source, and most also receive the device, so they read the
        // live state whenever UpdateProblemHeuristics runs.
        _problemHeuristicsSourceList.Add(
            new NoDataArrivingHeuristic(this));

        _problemHeuristicsSourceList.Add(
            new LowBatteryHeuristic(this, _device, DeviceHealthThresholds.Default));

        _problemHeuristicsSourceList.Add(
            new LowStorageHeuristic(this, _device, DeviceHealthThresholds.Default));

        _problemHeuristicsSourceList.Add(
            new ConnectionQualityHeuristic(this, _device, DeviceHealthThresholds.Default));

        _problemHeuristicsSourceList.Add(
            new ThermalThrottleHeuristic(this, _device));

        // The binding subscription is added to `_subscriptions`, so Dispose detaches it before the
        // list itself is disposed.
        _problemHeuristicsSourceList.Connect()
            .Bind(out _problemHeuristics)
            .SubCatchLog()
            .AddTo(_subscriptions);

        Log.Video.Info($"MobileCameraCaptureSource created for device: {device.DeviceName} ({device.DeviceId})");
    }

    public IVideoDeviceModelDevice VideoDevice { get; }

    public IVideoFrameDistributor VideoFrameDistributor => _videoFrameDistributor;

    public IMotionCaptureLiveModel MotionCaptureLiveModel { get; }

    public IMotionCaptureModel? MotionCaptureEncodingModel { get; private set; }

    public string Name => _device.DisplayName;

    public DeviceType DeviceType => DeviceType.MobileDevice;

    public bool IsEnabled => _isEnabledProp.Value;

    public bool IsConnected => _isConnectedProp.Value;

    public bool IsBuffering => _isBufferingProp.Value;

    public bool HasProblem
    {
        get => _hasProblem;
        private set => this.RaiseAndSetIfChanged(ref _hasProblem, value);
    }

    public TimeSpan? BufferingStartTime
    {
        get => _bufferingStartTime;
        private set => this.RaiseAndSetIfChanged(ref _bufferingStartTime, value);
    }

    public TimeInterval? AvailableDataInterval
    {
        get => _availableDataInterval;
        private set => this.RaiseAndSetIfChanged(ref _availableDataInterval, value);
    }

    public bool HasDataForInterval
    {
        get => _hasDataForInterval;
        private set => this.RaiseAndSetIfChanged(ref _hasDataForInterval, value);
    }

    public ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> ProblemHeuristics => _problemHeuristics;

    public MobileDevice Device => _device;

    /// <summary>
    /// Returns null for a sink that is already registered, so only the first registration gets a
    /// removal token. Both the add and the removal happen under `_syncRoot` and push the list to
    /// the running buffer pool.
    /// </summary>
    public IDisposable? AddVideoSinkBuffering(IVideoSink sink)
    {
        using (_syncRoot.EnterScope())
        {
            if (_sinksBuffering.Contains(sink))
                return null;

            _sinksBuffering.Add(sink);
            SyncBufferPoolSinks();
        }

        return Disposable.Create((source: this, sink), static v =>
        {
            using (v.source._syncRoot.EnterScope())
            {
                v.source._sinksBuffering.Remove(v.sink);
                v.source.SyncBufferPoolSinks();
            }
        });
    }

    /// <summary>
    /// Callers hold `_syncRoot`. When no start scope exists, or the scope has no pool, nothing
    /// happens; the device receives the list on its next start instead.
    /// </summary>
    private void SyncBufferPoolSinks()
    {
        if (_startScope?.Value.BufferPool is { } pool)
            pool.Sinks = _sinksBuffering;
    }

    /// <summary>
    /// Unlike buffering sinks, encoding sinks go to no running component when they change; they are
    /// read only when take sources are created.
    /// </summary>
    public IDisposable? AddVideoSinkEncoding(IVideoSink sink)
    {
        using (_syncRoot.EnterScope())
        {
            if (_sinksEncoding.Contains(sink))
                return null;

            _sinksEncoding.Add(sink);
        }

        // Like the buffering removal, this removal runs under `_syncRoot`.
        return Disposable.Create((source: this, sink), static v =>
        {
            using (v.source._syncRoot.EnterScope())
            {
                v.source._sinksEncoding.Remove(v.sink);
            }
        });
    }

    /// <summary>
    /// Updates available data interval based on buffering state. Actual availability is
    /// determined by the iOS ring buffer readiness (RingBufferReady).
    /// </summary>
    public void UpdateAvailableData(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // Both parameters are accepted but not read; availability is built only from state stored
        // by StartBufferingAsync and from the device's flags.
        Log.Video.Debug(
            $"MobileCameraCaptureSource.UpdateAvailableData[{GetHashCode():X8}]: {_device.DeviceName} - " +
            $"IsBuffering={IsBuffering}, RingBufferReady={_device.RingBufferReady}, HasData={HasDataForInterval} (before)");
        // If not buffering, we don't have data
        if (!IsBuffering)
        {
            Log.Video.Debug(
                $"MobileCameraCaptureSource.UpdateAvailableData: {_device.DeviceName} - IsBuffering=false, setting HasDataForInterval=false");
            AvailableDataInterval = null;
            HasDataForInterval = false;
            return;
        }

        // Gate on RingBufferReady: the preview can already show frames while the device's ring
        // buffer holds no samples to cut from, so HasDataForInterval stays false until the
        // device reports the buffer as ready.
        if (!_device.RingBufferReady)
        {
            Log.Video.Debug(
                $"MobileCameraCaptureSource.UpdateAvailableData: {_device.DeviceName} - RingBufferReady=false, waiting for iOS buffer to fill");
            AvailableDataInterval = null;
            HasDataForInterval = false;
            return;
        }

        // With 3s before and 3s after stored at start, the interval is [-3s, +3s] relative to the
        // trigger.
        AvailableDataInterval = new TimeInterval(-_requiredBeforeTrigger, _requiredAfterTrigger);

        // We have data if we're buffering and ring buffer is ready
        HasDataForInterval = IsEnabled && IsConnected;
        Log.Video.Trace(
            $"MobileCameraCaptureSource.UpdateAvailableData: {_device.DeviceName} - HasData={HasDataForInterval}, IsConnected={IsConnected}");
    }

    /// <summary>
    /// An iterator, so nothing runs until enumeration starts and the state is read at that moment.
    /// It yields the mobile take source first, then at most one motion-capture source.
    /// </summary>
    public IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval,
        TimeSpan triggerTime)
    {
        if (!IsEnabled || !IsConnected)
        {
            Log.Video.Debug(
                $"MobileCameraCaptureSource: Not creating take source - device disabled or disconnected: {_device.DeviceName} (IsEnabled={IsEnabled}, IsConnected={IsConnected})");
            yield break;
        }

        Log.Video.Info(
            $"MobileCameraCaptureSource: Creating take capture source for {_device.DeviceName}, interval={captureTimeInterval}, triggerTime={triggerTime}");

        // Gate on whether this device still qualifies for motion capture at trigger time: the global
        // `IsMocapAvailableAndChecked` master checkbox must be on, the per-source flag must be on,
        // and the camera angle must be an allowed one.
        bool shouldAttachMocap = ShouldAttachMotionCapture(
            _motionCaptureSettingsModel.IsMocapAvailableAndChecked.Value,
            VideoDevice.VideoSource.IsMotionCaptureEnabled,
            VideoDevice.VideoSource.CameraAngle);

        using Ref<IVideoDeviceStartScope>? scopeShare = _startScope?.TryShare();

        // Yielded even when not buffering, in which case the take source receives a null scope.
        yield return
            new TakeCaptureSourceMobileCamera(_device, _service, _fileStorageService, captureTimeInterval, triggerTime, scopeShare?.Share(), _sinksEncoding);

        if (shouldAttachMocap)
        {
            if (scopeShare is null)
            {
                // With mocap requested but no start scope, only the camera take source is produced
                // and a warning is logged.
                Log.Video.Warn(
                    $"MobileCameraCaptureSource: Motion capture is enabled for {_device.DeviceName} but the device is not buffering; the take will have no mocap data");
            }
            else if (scopeShare.Value.Value.BufferPool is null)
            {
                Log.Video.Warn(
                    $"MobileCameraCaptureSource: Motion capture is enabled for {_device.DeviceName} but its buffer pool is gone; the take will have no mocap data");
            }
            else
            {
                var activity = _sportActivityModel.Activity.Value;
                Log.Video.Info(
                    $"MobileCameraCaptureSource: Creating motion capture take source for {_device.DeviceName}");
                // A null share means the slot has been closed by Dispose. A non-null share is not
                // disposed here, because it passes to the motion-capture take source.
                Ref<IMotionCaptureService>? motionCaptureServiceShare = _motionCaptureService.TryShare();
                if (motionCaptureServiceShare is null)
                {
                    Log.Video.Warn(
                        $"MobileCameraCaptureSource: Motion capture is enabled for {_device.DeviceName} but its capture source is closed; the take will have no mocap data");
                    yield break;
                }
                yield return CreateMotionCaptureTakeSource(scopeShare.Value.Share(), motionCaptureServiceShare.Value, captureTimeInterval, activity);
            }
        }
    }

    /// <summary>
    /// The scope share is wrapped in a NonOwningVideoDeviceStartScope, and that wrapper, not the
    /// device scope itself, is what the inner source receives as owned.
    /// </summary>
    private TakeCaptureSourceDegradingMotionCapture CreateMotionCaptureTakeSource(
        Ref<IVideoDeviceStartScope> scopeShare,
        Ref<IMotionCaptureService> motionCaptureService,
        TimeInterval captureTimeInterval,
        ActivityEnum activity)
    {
        var sharedStartScope = new NonOwningVideoDeviceStartScope(scopeShare);
        var inner = new TakeCaptureSourceMotionCapture(
            this,
            Ref.Own<IVideoDeviceStartScope>(sharedStartScope),
            captureTimeInterval,
            _fileStorageService,
            _captureSettings,
            _motionCaptureSettingsModel,
            _takeDataFiles,
            _currentCaptureParameters,
            motionCaptureService,
            activity,
            _activeStudentService);

        // If building the degrading wrapper throws, the inner source is disposed so its scope and
        // service shares are released, and the exception is rethrown.
        try
        {
            return new TakeCaptureSourceDegradingMotionCapture(inner, _device.DeviceName);
        }
        catch
        {
            inner.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Decides whether a mobile-camera take source should schedule a motion-capture take source.
    /// All three gates must pass: the global `IsMocapAvailableAndChecked` master checkbox is on,
    /// the per-source `IsMotionCaptureEnabled` flag is on, and the device's camera angle is allowed.
    /// </summary>
    internal static bool ShouldAttachMotionCapture(
        bool isMocapAvailableAndChecked,
        bool isMotionCaptureEnabledForSource,
        CameraAngleEnum cameraAngle)
    {
        // Example: with the master checkbox on, the source flag on, and an angle that
        // AllowedCameraAngles rejects, the result is false.
        return isMocapAvailableAndChecked
            && isMotionCaptureEnabledForSource
            && AllowedCameraAngles.Allowed(cameraAngle);
    }

    /// <summary>
    /// Returns quietly if disposed, if the start gate is closed, or if the device fails to start.
    /// If cancelled after device IO was issued, it stops the device and then throws
    /// OperationCanceledException.
    /// </summary>
    public async Task StartBufferingAsync(CancellationToken ct = default)
    {
        if (_isDisposed)
            return;

        Log.Video.Info(
            $"MobileCameraCaptureSource[{GetHashCode():X8}]: StartBufferingAsync called for {_device.DeviceName} (DeviceId={_device.DeviceId})");
        // Blocks synchronously for the first capture-parameters value; a null value falls back to
        // 3 seconds on each side.
        var takeParams = _currentCaptureParameters.CurrentCaptureParameters.Take(1).Wait();
        TimeSpan beforeTrigger = takeParams?.BeforeTriggerDuration ?? TimeSpan.FromSeconds(3);
        TimeSpan afterTrigger = takeParams?.AfterTriggerDuration ?? TimeSpan.FromSeconds(3);
        // Example: with 3s before and 3s after, the device buffer is 3 + 3 + 1 = 7 seconds.
        TimeSpan bufferDuration = beforeTrigger + afterTrigger + TimeSpan.FromSeconds(1); // Add 1s margin

        // Store required times for updating available data later
        _requiredBeforeTrigger = beforeTrigger;
        _requiredAfterTrigger = afterTrigger;

        // Register this call's own cancellation source. No shared mutable slot is used:
        // a superseded call cannot null the CTS of the start that is actually in flight.
        using var startCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        CancellationToken startToken = startCts.Token;

        AwaitableDisposable<IDisposable> acquireLock;

        // Register this start and queue for the IO lock under `_syncRoot`, so a later stop
        // or dispose sees it and can cancel it.
        using (_syncRoot.EnterScope())
        {
            if (_startsClosed)
                return;

            _startsInFlight.Add(startCts);
            // The lock is requested inside the same `_syncRoot` section that registers the start,
            // so any stop or dispose that snapshots `_startsInFlight` afterwards sees and cancels
            // this start.
            acquireLock = _bufferingLock.LockAsync(startToken);
        }

        try
        {
            // If cancelled while still queued, the await throws before any device IO runs, so
            // there is nothing to unwind and the finally only deregisters.
            using (await acquireLock)
            {
                // Covers a cancellation that lands between the lock being granted and the device
                // start being issued.
                startToken.ThrowIfCancellationRequested();

                // Start video device.
                try
                {
                    var scope = await VideoDevice.StartAsync(
                        bufferDuration, _sinksBuffering, startToken);

                    // Releases any scope left over from an earlier start before the new one is
                    // owned, so a second start without a stop does not leak the first scope.
                    _startScope?.Dispose();
                    _startScope = Ref.Own(scope);

                    Log.Video.Info($"MobileCameraCaptureSource: VideoDevice started for {_device.DeviceName}");
                }
                catch (OperationCanceledException) when (startToken.IsCancellationRequested)
                {
                    await AbandonStartAsync();
                    throw;
                }
                catch (Exception e)
                {
                    Log.Video.Error(e,
                        $"MobileCameraCaptureSource: Failed to start VideoDevice for {_device.DeviceName}");
                    // The failure is logged and the method completes normally, so callers cannot
                    // tell it apart from a successful start.
                    return; // can't continue without video device
                }

                // The device is already running at this point, so a cancellation here stops it
                // before the exception is thrown.
                if (startToken.IsCancellationRequested)
                {
                    await AbandonStartAsync();
                    throw new OperationCanceledException(startToken);
                }

                // Configure buffering (pre/post seconds stored on iOS service)
                try
                {
                    Log.Video.Info(
                        $"MobileCameraCaptureSource: Sending ring buffer params to {_device.DeviceName} - before={beforeTrigger.TotalSeconds:F1}s, after={afterTrigger.TotalSeconds:F1}s");
                    await _service.SetRingBufferParamsAsync(_device.DeviceId, beforeTrigger, afterTrigger, startToken);
                    Log.Video.Info(
                        $"MobileCameraCaptureSource: Ring buffer params sent to {_device.DeviceName}");
                }
                catch (OperationCanceledException) when (startToken.IsCancellationRequested)
                {
                    await AbandonStartAsync();
                    throw;
                }
                catch (Exception e)
                {
                    // A failed parameter send is logged and start-up continues with the device
                    // running.
                    Log.Video.Error(e,
                        $"MobileCameraCaptureSource: Failed to send ring buffer params to {_device.DeviceName}");
                    // Continue - device might still work
                }

                if (startToken.IsCancellationRequested)
                {
                    await AbandonStartAsync();
                    throw new OperationCanceledException(startToken);
                }

                // Set initial available data state - actual availability determined by RingBufferReady
                AvailableDataInterval = null; // Will be set when we know we have data
                HasDataForInterval = false; // Will be updated by UpdateAvailableData

                Log.Video.Info(
                    $"MobileCameraCaptureSource: Waiting for iOS ring buffer to fill for {_device.DeviceName}");
            }
        }
        finally
        {
            // Runs on every exit path—completion, early return or exception—so a finished start is
            // never cancelled by a later stop.
            using (_syncRoot.EnterScope())
            {
                _startsInFlight.Remove(startCts);
            }
        }
    }

    /// <summary>
    /// Unwinds a start that was admitted, issued its device IO, and was then cancelled,
    /// so a cancelled start does not leave the camera running.
    /// </summary>
    private async Task AbandonStartAsync()
    {
        Log.Video.Info(
            $"MobileCameraCaptureSource: Start of {_device.DeviceName} was cancelled; stopping the device");
        await StopDeviceAsync();
    }

    public async Task StopBufferingAsync()
    {
        if (_isDisposed)
            return;

        Log.Video.Debug($"MobileCameraCaptureSource: StopBufferingAsync called for {_device.DeviceName}");
        // Availability is cleared before waiting for the lock, so readers see no data while the
        // stop is queued.
        AvailableDataInterval = null;
        HasDataForInterval = false;

        CancellationTokenSource[] startsInFlight;
        AwaitableDisposable<IDisposable> acquireLock;

        using (_syncRoot.EnterScope())
        {
            startsInFlight = _startsInFlight.ToArray();
            // The IO lock is requested before the starts are cancelled, so this stop is already
            // queued when a cancelled start releases the lock.
            acquireLock = _bufferingLock.LockAsync();
        }

        // Cancel starts already in flight first, so a start still stuck in device setup
        // releases the IO lock for this stop.
        CancelStarts(startsInFlight);

        using (await acquireLock)
        {
            await StopDeviceAsync();
        }
    }

    /// <summary>
    /// The CTS of a start that has just finished may already be disposed, because
    /// StartBufferingAsync disposes it on exit. ObjectDisposedException is therefore ignored, and
    /// the other starts are still cancelled.
    /// </summary>
    private static void CancelStarts(CancellationTokenSource[] startsInFlight)
    {
        for (int i = startsInFlight.Length - 1; i >= 0; i--)
        {
            try
            {
                startsInFlight[i].Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>
    /// Stops the device, relying on the caller already holding `_bufferingLock`
    /// (every call site acquires it first).
    /// </summary>
    private async Task StopDeviceAsync()
    {
        _startScope?.Dispose();
        _startScope = null;

        try
        {
            await VideoDevice.StopAsync();
        }
        catch (Exception e)
        {
            Log.Video.Error(e,
                $"MobileCameraCaptureSource: Failed to stop VideoDevice for {_device.DeviceName}");
        }

        // Also stop the iOS streaming
        try
        {
            await _service.StopStreamingAsync(_device.DeviceId);
        }
        catch (Exception e)
        {
            Log.Video.Error(e,
                $"MobileCameraCaptureSource: Failed to stop streaming for {_device.DeviceName}");
        }
    }

    public void UpdateProblemHeuristics(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // Every heuristic is updated before the aggregate is read, so HasProblem reflects this
        // round of updates.
        foreach (var heuristic in _problemHeuristicsSourceList.Items)
        {
            heuristic.Update(triggerTimeInterval, triggerTime);
        }

        // A disabled source never reports a problem, even if a heuristic detects one.
        HasProblem = IsEnabled && _problemHeuristicsSourceList.Items.Any(v => v.IsProblemDetected);
    }

    /// <summary>
    /// Tears down subscriptions, models and heuristics, then closes the start gate and starts an
    /// asynchronous device stop without waiting for it. `_isDisposed` is set in the finally, so
    /// even a failed teardown makes later calls return early.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _subscriptions.Dispose();

            _isBufferingProp.Dispose();
            _isConnectedProp.Dispose();
            _isEnabledProp.Dispose();

            _videoFrameDistributor.Dispose();
            MotionCaptureLiveModel.Dispose();
            _motionCaptureService.Dispose();

            foreach (var heuristic in _problemHeuristicsSourceList.Items)
                heuristic.Dispose();
            _problemHeuristicsSourceList.Dispose();

            // Close the start gate and cancel every in-flight start, so none of them
            // issues device IO on a disposed source.
            CancellationTokenSource[] startsInFlight;
            AwaitableDisposable<IDisposable> acquireLock;
            using (_syncRoot.EnterScope())
            {
                // After this point, a StartBufferingAsync call that reaches the gate returns
                // without registering or requesting the lock.
                _startsClosed = true;
                startsInFlight = _startsInFlight.ToArray();
                acquireLock = _bufferingLock.LockAsync();
            }
            CancelStarts(startsInFlight);
            // Not awaited: Dispose returns before the device is stopped, and StopOnDisposeAsync
            // logs any failure itself.
            _ = StopOnDisposeAsync(acquireLock);
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override string ToString()
    {
        return $"MobileCameraCaptureSource({_device.DeviceName})";
    }

    /// <summary>
    /// Waits for the IO lock that Dispose queued, stops the device, and logs rather than throws any
    /// exception, including a failure to get the lock.
    /// </summary>
    private async Task StopOnDisposeAsync(AwaitableDisposable<IDisposable> acquireLock)
    {
        try
        {
            using (await acquireLock)
            {
                await StopDeviceAsync();
            }
        }
        catch (Exception e)
        {
            Log.Video.Error(e,
                $"MobileCameraCaptureSource: Failed to stop {_device.DeviceName} on dispose");
        }
    }
}
