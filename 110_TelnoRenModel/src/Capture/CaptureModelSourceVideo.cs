/*
 * Wraps a video device attached to this PC as a capture source. It starts and stops the device's
 * buffering, feeds registered video sinks into the device's buffer pool, and hands the running
 * start scope to the capture sources made for each take. The constructor sets up the reactive
 * state: it mirrors the device flags into properties, rebuilds the motion capture service whenever
 * the runtime settings change, builds the problem heuristics, and tracks the buffering start time
 * and capture duration. StartBufferingAsync stores a scope, and CreateTakeCaptureSources or
 * StopBufferingAsync takes it, so buffering must be started again after either one. A single lock
 * guards the scope, the pending start and the buffering sink list.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.ML.MotionCapture;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Capture.ProblemHeuristic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Persistence.FileStorage;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using MC_DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;
using MC_VideoSourceIdentifier = MelraLin.Collect.Core.Video.VideoSourceIdentifier;
using MCMC_MotionCaptureEncodingModel = MelraLin.Video.ML.MotionCapture.MotionCaptureEncodingModel;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Video source from a device connected to the PC being used, e.g. a local webcam.
/// </summary>
public sealed class CaptureModelSourceVideo : ReactiveObject,
    ICaptureModelSourceVideo,
    IEnableLogger
{
    private readonly ISettingsModel _settingsModel;
    private readonly HardwareSettings _hardwareSettings;
    private readonly IFileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly DirectoryInfo _tempDir;
    private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;
    private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;
    private readonly ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> _problemHeuristics;
    /// <summary>
    /// Guards _startScope, _startScopeTask and _sinksBuffering between starts, stops, takes and
    /// sink registration, which may run on different threads.
    /// </summary>
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// Collects the constructor's subscriptions so that Dispose can release them all together.
    /// </summary>
    private readonly DisposableGroup _sub = new();
    private readonly SourceList<ICaptureModelProblemHeuristic> ProblemHeuristicsSourceList = new();
    /// <summary>
    /// This list instance itself is assigned to the buffer pool's Sinks, so every change is
    /// followed by a reassignment.
    /// </summary>
    private readonly List<IVideoSink> _sinksBuffering = [];
    /// <summary>
    /// Passed by reference to each TakeCaptureSourceVideo, so sinks added later are seen by takes
    /// created afterwards.
    /// </summary>
    private readonly List<IVideoSink> _sinksEncoding = [];
    private TimeInterval? _availableDataInterval;
    private TimeSpan? _bufferingStartTime;
    private bool _hasDataForInterval;
    private bool _hasProblem;
    private bool _isDisposed;
    /// <summary>
    /// Scope of a completed device start. It is null while not buffering, and after a take or a
    /// stop has taken it.
    /// </summary>
    private IVideoDeviceStartScope? _startScope;
    /// <summary>
    /// The start still in progress. It is cleared when that start finishes or when a stop takes it
    /// over.
    /// </summary>
    private Task<IVideoDeviceStartScope>? _startScopeTask;
    private readonly ICurrentCaptureParametersModel _currentCaptureParameters;
    private readonly IPrecisionClock _clock;
    private readonly IVisualizationCalibrationSerializationService _visualizationCalibrationSerializationService;
    private readonly VideoEncoderService _videoEncoderService;
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IActiveStudentService _activeStudentService;
    /// <summary>
    /// Not readonly because it is disposed and replaced on every MocapRuntimeSettings emission.
    /// </summary>
    private IMotionCaptureService _motionCaptureService;
    private readonly VideoFrameDistributor _videoFrameDistributor;
    /// <summary>
    /// Kept current from the capture parameters, and used as the base buffer length when buffering
    /// starts.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;


    public CaptureModelSourceVideo(
        IVideoDeviceModelDevice videoDevice,
        ISettingsModel settingsModel,
        IFileStorageService fileStorageService,
        ITakeDataFilesService takeDataFiles,
        DirectoryInfo tempDir,
        ICurrentCaptureParametersModel currentCaptureParameters,
        IPrecisionClockFactory clockFactory,
        HardwareSettings hardwareSettings,
        IVisualizationCalibrationSerializationService visualizationCalibrationSerializationService,
        VideoEncoderService videoEncoderService,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureServiceFactory motionCaptureServiceFactory,
        ISportActivityModel sportActivityModel,
        IActiveStudentService activeStudentService,
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory
    )
    {
        // These two are checked first because the later assignments use them without their own
        // null checks.
        ArgumentNullException.ThrowIfNull(videoEncoderService);
        ArgumentNullException.ThrowIfNull(motionCaptureServiceFactory);

        VideoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _fileStorageService =
            fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _tempDir = tempDir ?? throw new ArgumentNullException(nameof(tempDir));
        _currentCaptureParameters = currentCaptureParameters ??
                                    throw new ArgumentNullException(nameof(currentCaptureParameters));
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService ??
                                                        throw new ArgumentNullException(
                                                            nameof(visualizationCalibrationSerializationService));

        _videoEncoderService = videoEncoderService;
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _currentCaptureParameters = currentCaptureParameters ??
                                    throw new ArgumentNullException(nameof(currentCaptureParameters));
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService ??
                                                        throw new ArgumentNullException(
                                                            nameof(visualizationCalibrationSerializationService));

        _videoEncoderService = videoEncoderService;
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));

        // One distributor is shared by the live motion capture model and the VideoFrameDistributor
        // property.
        _videoFrameDistributor = new VideoFrameDistributor();

        MotionCaptureLiveModel = new MotionCaptureLiveModel(
            motionCaptureSettingsModel,
            motionCaptureLiveServiceFactory,
            _videoFrameDistributor,
            videoDevice.VideoSource,
            sportActivityModel);

        // On each settings emission, the old service is disposed before the new one is created.
        // The person detection model and batch size come from the settings, while the pose model
        // is fixed. The encoding model is then rebuilt around the new service, so
        // MotionCaptureEncodingModel always wraps the current service.
        _motionCaptureSettingsModel.MocapRuntimeSettings.Subscribe(v =>
        {
            // Create a motion capture service based on the selected person detection model
            _motionCaptureService?.Dispose();
            _motionCaptureService = motionCaptureServiceFactory.CreateMotionCaptureService(
                MelraLin.Video.ML.Person.PersonDetectModelDefinition.FromEnum(v.PersonDetectModel),
                MelraLin.Video.ML.Pose.PoseDetectModelDefinition.RTMPose_X_F32,
                v.BatchSize);

            // Create encoding model
            MotionCaptureEncodingModel = new MCMC_MotionCaptureEncodingModel(_motionCaptureService);
        }).AddTo(_sub);

        // If the device observable faults, the error is logged and the stream completes instead of
        // faulting the property, so IsEnabled keeps its last value.
        _isEnabledProp = videoDevice.WhenAnyValue(v => v.IsEnabled)
            .Catch<bool, Exception>(e =>
            {
                Log.Collect.Error(e, "Error when figuring out whether a video device is enabled or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsEnabled);

        _isBufferingProp = videoDevice.WhenAnyValue(v => v.IsBuffering)
            .Catch<bool, Exception>(e =>
            {
                Log.Collect.Error(e, "Error when figuring out whether a video device is buffering or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsBuffering);

        _isConnectedProp = videoDevice.WhenAnyValue(v => v.IsConnected)
            .Catch<bool, Exception>(e =>
            {
                Log.Collect.Error(e, "Error when figuring out whether a video device is connected or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsConnected);

        // The clock stamps BufferingStartTime.
        _clock = clockFactory.CreateClock(false);

        // Every heuristic gets this source. Several also get the capture parameters, the device or
        // the live mocap model they watch. UpdateProblemHeuristics drives all of them.
        ProblemHeuristicsSourceList.Add(new NoDataArrivingHeuristic(this));
        ProblemHeuristicsSourceList.Add(new InsufficientDataHeuristic(this, currentCaptureParameters));
        ProblemHeuristicsSourceList.Add(new NotConnectedHeuristic(this));
        ProblemHeuristicsSourceList.Add(new DeviceIsDriftingHeuristic(this, currentCaptureParameters));
        ProblemHeuristicsSourceList.Add(new VideoSourceDroppingFramesHeuristic(this, videoDevice));
        ProblemHeuristicsSourceList.Add(new MoCapNoPersonDetectedHeuristic(this, MotionCaptureLiveModel, _motionCaptureSettingsModel));
        // Bind exposes the heuristics as a read-only collection that follows the source list.
        ProblemHeuristicsSourceList.Connect()
            .Bind(out _problemHeuristics)
            .SubCatchLog()
            .AddTo(_sub);

        // The buffering start is stamped when the device reports that buffering began, and cleared
        // when it stops. StopBufferingAsync also clears it directly.
        videoDevice.WhenAnyValue(v => v.IsBuffering)
            .Subscribe(v =>
            {
                if (v)
                {
                    BufferingStartTime = _clock.GetTimeSpan();
                }
                else
                {
                    BufferingStartTime = null;
                }
            })
            .AddTo(_sub);

        // The latest capture duration is kept, so a start picks up the value current at that
        // moment.
        currentCaptureParameters.CurrentCaptureParameters
            .Subscribe(parameters =>
            {
                _captureDuration = parameters.CaptureDuration;
            })
            .AddTo(_sub);
    }

    /// <summary>
    /// Set only by UpdateAvailableData, from the current scope. It is Zero when nothing is
    /// buffering.
    /// </summary>
    public TimeInterval? AvailableDataInterval
    {
        get => _availableDataInterval;

        private set => this.RaiseAndSetIfChanged(ref _availableDataInterval, value);
    }

    public TimeSpan? BufferingStartTime
    {
        get => _bufferingStartTime;
        private set => this.RaiseAndSetIfChanged(ref _bufferingStartTime, value);
    }

    /// <summary>
    /// True only when the source is enabled and connected and its buffered interval spans the
    /// trigger interval.
    /// </summary>
    public bool HasDataForInterval
    {
        get => _hasDataForInterval;

        private set => this.RaiseAndSetIfChanged(ref _hasDataForInterval, value);
    }

    /// <summary>
    /// Recomputed by UpdateProblemHeuristics after each heuristic has been updated.
    /// </summary>
    public bool HasProblem
    {
        get => _hasProblem;
        private set => this.RaiseAndSetIfChanged(ref _hasProblem, value);
    }

    /// <summary>
    /// These three mirror the device flags through the helpers built in the constructor.
    /// </summary>
    public bool IsBuffering => _isBufferingProp.Value;
    public bool IsConnected => _isConnectedProp.Value;
    public bool IsEnabled => _isEnabledProp.Value;

    public string Name => VideoDevice.VideoSource.DisplayName;
    public MC_DeviceType DeviceType => MC_DeviceType.Camera;
    public ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> ProblemHeuristics => _problemHeuristics;
    public IVideoDeviceModelDevice VideoDevice { get; }

    public IVideoFrameDistributor VideoFrameDistributor => _videoFrameDistributor;

    public IMotionCaptureLiveModel MotionCaptureLiveModel { get; }

    /// <summary>
    /// Replaced whenever MocapRuntimeSettings emits.
    /// </summary>
    public IMotionCaptureModel MotionCaptureEncodingModel { get; private set; }


    /// <summary>
    /// This is an iterator, so the scope is only taken when the caller starts enumerating. It
    /// yields nothing if buffering was never started, or if a take or stop already took the scope.
    /// Otherwise it yields a video source and, under some conditions, a motion capture source, both
    /// sharing one scope.
    /// </summary>
    public IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(
        TimeInterval captureTimeInterval)
    {
        // Take the device start scope. Ownership is transferred to the take capture source.
        IVideoDeviceStartScope? videoDeviceStartScopeRaw = Interlocked.Exchange(ref _startScope, null);
        if (videoDeviceStartScopeRaw is not null)
        {
            using Ref<IVideoDeviceStartScope> scope = videoDeviceStartScopeRaw.Own();

            yield return new TakeCaptureSourceVideo(
                this,
                scope.Share(),
                captureTimeInterval,
                VideoDevice,
                _settingsModel,
                _takeDataFiles,
                _tempDir,
                _sinksEncoding,
                _currentCaptureParameters,
                _visualizationCalibrationSerializationService,
                _videoEncoderService
            );

            // Motion capture data is only captured when mocap is available and checked in the
            // settings, is enabled on this video source, and the camera angle is allowed. The take
            // gets the service and activity current at this moment.
            if (_motionCaptureSettingsModel.IsMocapAvailableAndChecked.Value && VideoDevice.VideoSource.IsMotionCaptureEnabled && AllowedCameraAngles.Allowed(VideoDevice.VideoSource.CameraAngle))
            {
                yield return new TakeCaptureSourceMotionCapture(
                    this,
                    scope.Share(),
                    captureTimeInterval,
                    _fileStorageService,
                    _settingsModel.Capture,
                    _motionCaptureSettingsModel,
                    _takeDataFiles,
                    _currentCaptureParameters,
                    _motionCaptureService,
                    _sportActivityModel.Activity.Value,
                    _activeStudentService
                );
            }
        }
    }

    // ReSharper disable once NotDisposedResourceIsReturned
    public IDisposable? AddVideoSinkBuffering(IVideoSink sink)
    {
        // The whole check, add and pool update runs under the lock, so it cannot interleave with a
        // start completing or a stop.
        using (_syncRoot.EnterScope())
        {
            // Do not add the same sink twice
            if (_sinksBuffering.Contains(sink))
            {
                // A duplicate sink returns null, so the caller gets nothing to dispose and the
                // first registration stays in charge of removal.
                return null;
            }

            _sinksBuffering.Add(sink);

            // If we are already buffering, add the new VideoSink at runtime
            if (_startScope?.BufferPool is not null)
            {
                // When the device is already running, the pool gets the updated list straight
                // away.
                _startScope.BufferPool.Sinks = _sinksBuffering;
            }
            // We are not yet buffering, so when we are done starting, we will update the buffering pool sinks
            else if (_startScopeTask is not null)
            {
                // When a start is pending, the list is applied once it finishes.
                // OnlyOnRanToCompletion skips this for faulted or cancelled starts, and the
                // continuation takes the lock again because it runs later on another thread.
                _startScopeTask.ContinueWith(t =>
                {
                    IVideoBufferPool? bufferPool = t.Result.BufferPool;
                    using (_syncRoot.EnterScope())
                    {
                        if (bufferPool is not null)
                        {
                            bufferPool.Sinks = _sinksBuffering;
                        }
                    }
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
            }
        }

        // Disposing removes the sink and, if a scope is running at that moment, reapplies the list
        // so the pool stops feeding it.
        return Disposable.Create((_sinksBuffering, sink), v =>
        {
            v._sinksBuffering.Remove(v.sink);

            // If we are already buffering, remove the VideoSink at runtime
            if (_startScope?.BufferPool is not null)
            {
                _startScope.BufferPool.Sinks = _sinksBuffering;
            }
        });
    }

    // ReSharper disable once NotDisposedResourceIsReturned
    public IDisposable? AddVideoSinkEncoding(IVideoSink sink)
    {
        // Do not add the same sink twice
        if (_sinksEncoding.Contains(sink))
        {
            // A duplicate registration returns null, just as in AddVideoSinkBuffering.
            return null;
        }

        _sinksEncoding.Add(sink);

        // Disposing only removes the sink from the shared list. Takes created after that no longer
        // see it.
        return Disposable.Create((_sinksEncoding, sink), v => { v._sinksEncoding.Remove(v.sink); });
    }

    public async Task StartBufferingAsync(CancellationToken ct = default)
    {
        // After Dispose, starting is ignored without error.
        if (_isDisposed)
        {
            return;
        }

        Task<IVideoDeviceStartScope>? startTask;
        using (_syncRoot.EnterScope())
        {
            // A new device start is only requested when no completed scope exists. When one does
            // exist, the rest of the method just waits on whatever task is stored.
            if (_startScope is null)
            {
                // The buffer length is the capture duration plus a compensation derived from the
                // launch monitor's trigger delay settings.
                var compensation =
                    ExtendCaptureBufferHelper.CompensateForTriggerDelay(_hardwareSettings.LaunchMonitor.TriggerDelayMs,
                        _hardwareSettings.LaunchMonitor.LaunchMonitor);

                _startScopeTask = VideoDevice.StartAsync(
                    _captureDuration + compensation,
                    _sinksBuffering
                );
            }

            // The task is copied under the lock so that the await below happens outside it.
            startTask = _startScopeTask;
        }

        if (startTask is not null)
        {
            IVideoDeviceStartScope? startedScope = null;
            try
            {
                // If the start faults or is cancelled, the exception reaches the caller after the
                // finally block has run.
                startedScope = await startTask;
            }
            finally
            {
                using (_syncRoot.EnterScope())
                {
                    // A stop that took the pending start owns its scope, so it is not stored here.
                    if (_startScopeTask == startTask)
                    {
                        // After a failed start this stores null and clears the task, so the next
                        // StartBufferingAsync call requests a fresh start.
                        _startScope = startedScope;
                        _startScopeTask = null;
                    }
                }
            }
        }
    }

    public async Task StopBufferingAsync()
    {
        // Cleared before the disposed check, so the property is reset even after Dispose.
        BufferingStartTime = null;

        if (_isDisposed)
        {
            return;
        }

        // The scope is taken atomically so a concurrent take or stop cannot get it too. The device
        // is stopped first, and the scope is disposed only after StopAsync finishes. A start still
        // pending is taken over and awaited. When there is no scope, StopAsync is not called.
        IVideoDeviceStartScope? scope;
        Task<IVideoDeviceStartScope>? pendingStart;
        using (_syncRoot.EnterScope())
        {
            scope = Interlocked.Exchange(ref _startScope, null);
            // A pending start is only taken over when no completed scope exists. Either way the
            // stored task is cleared, so a running StartBufferingAsync sees the mismatch and does
            // not store its scope.
            pendingStart = scope is null ? _startScopeTask : null;
            _startScopeTask = null;
        }

        if (pendingStart is not null)
        {
            // If the taken-over start fails, the exception propagates here, and neither StopAsync
            // nor any disposal happens.
            scope = await pendingStart;
        }

        // Disposable.Empty lets one using statement cover both the scope and no-scope cases. The
        // scope is disposed only after StopAsync has completed.
        using (scope ?? Disposable.Empty)
        {
            if (scope is not null)
            {
                await VideoDevice.StopAsync();
            }
        }
    }

    /// <summary>
    /// Disposing twice does nothing. _isDisposed is set in finally, so a failed disposal is not
    /// retried either. The running scope is disposed without calling StopAsync.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            Interlocked.Exchange(ref _startScope, null)?.Dispose();

            // Each heuristic is disposed before the list that holds them.
            foreach (var heuristic in ProblemHeuristicsSourceList.Items)
            {
                heuristic.Dispose();
            }

            ProblemHeuristicsSourceList.Dispose();
            _isBufferingProp.Dispose();
            _isEnabledProp.Dispose();
            _isConnectedProp.Dispose();
            _sub.Dispose();
            _clock.Dispose();

            MotionCaptureLiveModel.Dispose();
            // Disposes the service created by the latest settings emission. Earlier ones were
            // already disposed by the subscription.
            _motionCaptureService.Dispose();
            _videoFrameDistributor.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Called from outside with the trigger interval. It refreshes AvailableDataInterval and
    /// HasDataForInterval from the live scope, so both read Zero and false when not buffering or
    /// after a take.
    /// </summary>
    public void UpdateAvailableData(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // `_startScope` may change at any time, so read it once.
        TimeInterval bufferingInterval = Volatile.Read(in _startScope)?.GetAvailableDataInterval() ??
                                         TimeInterval.Zero;
        AvailableDataInterval = bufferingInterval;
        // A disabled or disconnected source never reports data, even if its buffer still covers
        // the interval.
        HasDataForInterval = IsEnabled && IsConnected && bufferingInterval.Spans(triggerTimeInterval);
    }

    /// <summary>
    /// Each heuristic is updated before HasProblem is computed, so the flags it reads come from
    /// this call.
    /// </summary>
    public void UpdateProblemHeuristics(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        foreach (ICaptureModelProblemHeuristic heuristic in ProblemHeuristicsSourceList.Items)
        {
            heuristic.Update(triggerTimeInterval, triggerTime);
        }

        // A disabled source never reports a problem, whatever its heuristics say.
        HasProblem = IsEnabled && ProblemHeuristicsSourceList.Items.Any(v => v.IsProblemDetected);
    }

    /// <summary>
    /// The video source is cast to its identifier type, which supplies the text shown in log
    /// messages.
    /// </summary>
    public override string ToString() =>
        $"{nameof(CaptureModelSourceVideo)}({(MC_VideoSourceIdentifier)VideoDevice.VideoSource})";
}
