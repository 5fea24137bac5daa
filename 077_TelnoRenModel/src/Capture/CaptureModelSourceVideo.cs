/*
 * Wraps one video device as a capture source: it starts and stops buffering on the device, checks
 * whether the buffered data covers a requested trigger interval, runs a set of problem heuristics,
 * and hands the device's start scope to take capture sources when a take is created.
 * StartBufferingAsync starts the device for the cached capture duration plus a launch-monitor
 * trigger-delay compensation and keeps the resulting start scope. CreateTakeCaptureSources removes
 * that scope and shares it with a video take source and, when motion capture applies, a motion
 * capture source, so the next StartBufferingAsync starts the device afresh. The sink lists, the
 * start scope, the in-flight start task and the disposed flag are shared state guarded by a lock,
 * while an async gate lets only one start or stop run at a time. Subscriptions made in the
 * constructor mirror device flags, swap the motion capture detector when runtime settings change,
 * and record when buffering began.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using Nito.AsyncEx;
using ReactiveUI;
using TelnoRen.Model.Calibration;
using TelnoRen.Model.Capture.ProblemHeuristic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MotionCaptureEncodingModel = MelraLin.Video.ML.MotionCapture.MotionCaptureEncodingModel;
using MotionCaptureLiveModel = TelnoRen.Model.Analysis.DataVisuals.MotionCapture.MotionCaptureLiveModel;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Capture model source for a video camera. Manages its own start/stop lifecycle.
/// <see cref="StartBufferingAsync"/> starts the camera; <see cref="CreateTakeCaptureSources"/> takes over
/// the resulting start scope and shares it with the take capture sources.
/// <para>
/// Encoding sinks are registered via <see cref="AddVideoSinkEncoding"/> and buffering sinks via
/// <see cref="AddVideoSinkBuffering"/>.
/// </para>
/// </summary>
public sealed class CaptureModelSourceVideo: ReactiveObject, ICaptureModelSourceVideo
{
    /// <summary>
    /// Built in the constructor on this source's frame distributor and disposed in Dispose.
    /// </summary>
    public IMotionCaptureLiveModel MotionCaptureLiveModel { get; }
    /// <summary>
    /// Rebuilt on the new detector each time the motion capture runtime settings emit; null until
    /// the first emission.
    /// </summary>
    public IMotionCaptureModel? MotionCaptureEncodingModel { get; private set; }
    
    private readonly ISettingsModel _settingsModel;
    private readonly HardwareSettings _hardwareSettings;
    private readonly IFileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFiles;
    /// <summary>
    /// These three mirror the device's IsBuffering, IsConnected and IsEnabled; on a stream error
    /// they log and fall back to the device's value at that moment.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;
    private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;
    private readonly ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> _problemHeuristics;
    /// <summary>
    /// Holds the heuristics added in the constructor; _problemHeuristics is the read-only view
    /// bound to it and exposed as ProblemHeuristics.
    /// </summary>
    private readonly SourceList<ICaptureModelProblemHeuristic> ProblemHeuristicsSourceList = new ();
    /// <summary>
    /// Passed to the device when it starts, and assigned again to the running buffer pool whenever
    /// a sink is added or removed.
    /// </summary>
    private readonly List<IVideoSink> _sinksBuffering = [];
    /// <summary>
    /// Passed to each video take source; here the list is only recorded and is not pushed to a
    /// running pool.
    /// </summary>
    private readonly List<IVideoSink> _sinksEncoding = [];
    private readonly DisposableGroup _sub = [];
    /// <summary>
    /// Guards the sink lists, _startScope, _startScopeTask and _isDisposed; it is held only for
    /// short sections and never across an await.
    /// </summary>
    private readonly Lock _syncRoot = new ();
    private readonly DirectoryInfo _tempDir;
    private TimeInterval? _availableDataInterval;
    private TimeSpan? _bufferingStartTime;
    
    // Cached from CurrentCaptureParameters.CaptureDuration; used as the buffer duration when starting the device.
    private TimeSpan _captureDuration = TimeSpan.Zero;
    private bool _hasDataForInterval;
    private bool _hasProblem;
    private bool _isDisposed;
    /// <summary>
    /// Start scope of the running device, owned here until CreateTakeCaptureSources,
    /// StopBufferingAsync or Dispose takes it and sets this back to null.
    /// </summary>
    private IVideoDeviceStartScope? _startScope;
    /// <summary>
    /// The start in flight, or the one that produced _startScope; while it is non-null
    /// StartBufferingAsync waits on it instead of starting again.
    /// </summary>
    private Task<IVideoDeviceStartScope?>? _startScopeTask;
    /// <summary>
    /// Serializes StartBufferingAsync and StopBufferingAsync, so a stop waits until a start that is
    /// awaiting the device has finished.
    /// </summary>
    private readonly AsyncLock _startStopGate = new AsyncLock();
    private readonly ICurrentCaptureParametersModel _currentCaptureParameters;
    private readonly IPrecisionClock _clock;
    private readonly IVisualizationCalibrationSerializationService _visualizationCalibrationSerializationService;
    private readonly VideoEncoderService _videoEncoderService;
    /// <summary>
    /// Holds the current detector; Replace swaps it when settings change and TryShare hands a
    /// reference to a motion capture take source, or null when none is available.
    /// </summary>
    private readonly MotionCaptureServiceSlot _motionCaptureService = new ();
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IActiveStudentService _activeStudentService;
    /// <summary>
    /// Carries this device's frames; the live motion capture model is built on it.
    /// </summary>
    private readonly VideoFrameDistributor _videoFrameDistributor;
    private readonly VideoFilterProcessingStateModel _videoFilterProcessingStateModel;
    public IVideoFilterProcessingStateModel VideoFilterProcessingStateModel => _videoFilterProcessingStateModel;
    public CaptureModelSourceVideo(IVideoDeviceModelDevice videoDevice, 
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
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory)
    {
        // These two are checked here because their later uses have no null check of their own.
        ArgumentNullException.ThrowIfNull(videoEncoderService);
        ArgumentNullException.ThrowIfNull(motionCaptureServiceFactory);
        VideoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
         _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _tempDir = tempDir ?? throw new ArgumentNullException(nameof(tempDir));
        _currentCaptureParameters = currentCaptureParameters ?? throw new ArgumentNullException(nameof(currentCaptureParameters));
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService ?? throw new ArgumentNullException(nameof(visualizationCalibrationSerializationService));
        _videoEncoderService = videoEncoderService;
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _currentCaptureParameters = currentCaptureParameters ?? throw new ArgumentNullException(nameof(currentCaptureParameters));
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService ?? throw new ArgumentNullException(nameof(visualizationCalibrationSerializationService));
        _videoEncoderService = videoEncoderService;
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        // The distributor must exist before the live model below, which takes it as an argument.
        _videoFrameDistributor = new VideoFrameDistributor(VideoDevice.VideoSource.DisplayName);
        _videoFilterProcessingStateModel = new VideoFilterProcessingStateModel(VideoDevice.VideoSource,
            settingsModel.Video, CalibrationConfig.CharucoDefault);
        
        MotionCaptureLiveModel = new MotionCaptureLiveModel(_motionCaptureSettingsModel,
            motionCaptureLiveServiceFactory,
            _videoFrameDistributor,
            VideoDevice.VideoSource,
            sportActivityModel);
        
        // Each settings emission creates a detector from the chosen person-detect model and batch
        // size with a fixed pose model, swaps it into the slot, and builds a new encoding model on
        // it.
        this._motionCaptureSettingsModel.MocapRuntimeSettings.Subscribe(v =>
        {
            var newDetector = motionCaptureServiceFactory.CreateMotionCaptureService(
                PersonDetectModelDefinition.FromEnum(v.PersonDetectModel),
                PoseDetectModelDefinition.RTMPose_X_F32,
                v.BatchSize);
            this._motionCaptureService.Replace(newDetector);

            MotionCaptureEncodingModel = new MotionCaptureEncodingModel(newDetector);
        }).AddTo(_sub);

        // Catch swaps a failing stream for a single current value, so after an error the property
        // keeps that value and no longer follows the device.
        _isEnabledProp = VideoDevice.WhenAnyValue(v => v.IsEnabled)
            .Catch((Exception e) =>
            {
                Log.Collect.Error(e, "Error when figuring out whether a video device is enabled or not");
                return Observable.Return(VideoDevice.IsEnabled);
            })
            .ToProperty(this, vm => vm.IsEnabled);
        _isBufferingProp = VideoDevice.WhenAnyValue(v => v.IsBuffering)
            .Catch((Exception e) =>
            {
                Log.Collect.Error(e, "Error when figuring out whether a video device is buffering or not");
                return Observable.Return(VideoDevice.IsBuffering);
            })
            .ToProperty(this, vm => vm.IsBuffering);
        _isConnectedProp = VideoDevice.WhenAnyValue(v => v.IsConnected)
            .Catch((Exception e) =>
            {
                Log.Collect.Error(e, "Error when figuring out whether a video device is connected or not");
                return Observable.Return(VideoDevice.IsConnected);
            })
            .ToProperty(this, vm => vm.IsConnected);
        // Clock used to stamp BufferingStartTime; disposed with this source.
        _clock = clockFactory.CreateClock(false);
        // All of these are updated together in UpdateProblemHeuristics, and HasProblem becomes
        // true when any one of them detects a problem while the device is enabled.
        ProblemHeuristicsSourceList.Add(new NoDataArrivingHeuristic(this));
        ProblemHeuristicsSourceList.Add(new InsufficientDataHeuristic(this, currentCaptureParameters));
        ProblemHeuristicsSourceList.Add(new NotConnectedHeuristic(this));
        ProblemHeuristicsSourceList.Add(new DeviceIsDriftingHeuristic(this, currentCaptureParameters));
        ProblemHeuristicsSourceList.Add(new VideoSourceDroppingFramesHeuristic(this, videoDevice));
        // Null for devices that do not report clock sync quality, which makes the heuristic a no-op for them.
        IClockSyncQualityProvider? clockSyncProvider = videoDevice as IClockSyncQualityProvider;
        ProblemHeuristicsSourceList.Add(
            new InsufficientClockSyncAccuracyHeuristic(this, clockSyncProvider));
        ProblemHeuristicsSourceList.Add(new MoCapNoPersonDetectedHeuristic(this, MotionCaptureLiveModel, 
            _motionCaptureSettingsModel));
        // Bind fills _problemHeuristics from the source list and keeps it in step with later
        // changes.
        ProblemHeuristicsSourceList.Connect()
            .Bind(out _problemHeuristics)
            .SubCatchLog()
            .AddTo(_sub);
        // Record buffering start time
        VideoDevice.WhenAnyValue(v => v.IsBuffering)
            .Subscribe(v =>
            {
                // The clock time is taken when IsBuffering turns true and cleared when it turns
                // false; StopBufferingAsync also clears it directly.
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
        
        // Capture parameters are provided by upstream components, this just captures the current one
        currentCaptureParameters.CurrentCaptureParameters.Subscribe(parameters =>
        {
            // Only the cached value is read by StartBufferingAsync, so a new duration affects the
            // next device start, not one that is already running.
            _captureDuration = parameters.CaptureDuration;
        }).AddTo(_sub);
    }

    /// <summary>
    /// State of dynamic interval-based data. Eg. AvailableDataInterval. Can only do anything with intervals,
    /// not with specific time since capture start time may differ.
    /// </summary>
    public TimeInterval? AvailableDataInterval
    {
        // Set only by UpdateAvailableData from the current start scope.
        get => _availableDataInterval;
        private set => this.RaiseAndSetIfChanged(ref _availableDataInterval, value);
    }
    
    public TimeSpan? BufferingStartTime
    {
        get => _bufferingStartTime;
        private set => this.RaiseAndSetIfChanged(ref _bufferingStartTime, value);
    }

    public bool HasDataForInterval
    {
        // True only when the device is enabled, connected and its available data spans the trigger
        // interval; see UpdateAvailableData.
        get => _hasDataForInterval;
        private set => this.RaiseAndSetIfChanged(ref _hasDataForInterval, value);
    }

    public bool HasProblem
    {
        // Recomputed by UpdateProblemHeuristics.
        get => _hasProblem;
        private set => this.RaiseAndSetIfChanged(ref _hasProblem, value);
    }
    public bool IsBuffering => _isBufferingProp.Value;
    public bool IsConnected => _isConnectedProp.Value;
    public bool IsEnabled => _isEnabledProp.Value;
    /// <summary>
    /// Built by GetCameraAngleDisplayName.
    /// </summary>
    public string Name => GetCameraAngleDisplayName();
    /// <summary>
    /// Mobile and UVC cameras have no angle here, matching Name, which shows only their display
    /// name.
    /// </summary>
    public string? Angle => VideoDevice.VideoSource.CameraAngle is CameraAngleEnum.Mobile or CameraAngleEnum.UVC
        ? null
        : VideoDevice.VideoSource.Angle;
    public string DisplayName => VideoDevice.VideoSource.DisplayName;
    public DeviceType DeviceType => DeviceType.CameraVideo;
    public ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> ProblemHeuristics => _problemHeuristics;
    public IVideoDeviceModelDevice VideoDevice { get; }
    public IVideoFrameDistributor VideoFrameDistributor => _videoFrameDistributor;

    /// <summary>
    /// Take my start scope and pass it onto the take capture sources. Yields nothing if there is no start scope.
    /// </summary>
    public IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, 
        TimeSpan triggerTime)
    {
        // This is an iterator, so nothing here, including taking the start scope, runs until the
        // caller begins enumerating the result.
        IVideoDeviceStartScope? ourScope;
        // Scope and task are cleared together so the next StartBufferingAsync starts the device
        // again instead of reusing the scope that is handed off here.
        using(_syncRoot.EnterScope()){
            ourScope = _startScope;
            _startScope = null;
            _startScopeTask = null;
        }
        // With no scope the sequence is empty, for example when buffering never started or a
        // previous take already took the scope.
        if (ourScope is null) yield break;
        // Each take source receives its own Share of this owner; the owner itself is disposed when
        // enumeration ends or the enumerator is disposed early.
        using var scope = ourScope.Own();
        // The video take source is always yielded first and gets the encoding sinks and the filter
        // processing state.
        yield return new TakeCaptureSourceVideo(this, scope.Share(), captureTimeInterval,
            triggerTime, VideoDevice, _settingsModel, 
            _takeDataFiles, _tempDir,
            _sinksEncoding, _currentCaptureParameters,
            _visualizationCalibrationSerializationService, _videoEncoderService,
            _videoFilterProcessingStateModel, null);
        
        // Motion capture inference depends on its own setting.
        if (_motionCaptureSettingsModel.IsMocapAvailableAndChecked.Value
            && VideoDevice.VideoSource.IsMotionCaptureEnabled
            && AllowedCameraAngles.Allowed((MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)VideoDevice.VideoSource.CameraAngle))
        {
            // Reached only when motion capture is available and checked, enabled on this video
            // source, and the camera angle is allowed; the angle is cast from the collect enum to
            // the domain enum for that check.
            var activity = _sportActivityModel.Activity.Value;
            var scopeShare = scope.Share();
            Ref<IMotionCaptureService>? detectorShare = _motionCaptureService.TryShare();
            // Without a detector the extra scope share is released and only the video source is
            // yielded.
            if (detectorShare is not Ref<IMotionCaptureService> detectorRef)
            {
                scopeShare.Dispose();
                yield break;
            }
            var motionCaptureSource = new TakeCaptureSourceMotionCapture(this, scopeShare, captureTimeInterval,
                _fileStorageService,
                _settingsModel.Capture,
                _motionCaptureSettingsModel,
                _takeDataFiles,
                _currentCaptureParameters,
                detectorRef,
                activity,
                _activeStudentService);
            TakeCaptureSourceDegradingMotionCapture wrapper;
            // The inner source already holds a scope share and a detector reference, so it is
            // disposed before rethrowing if the wrapper cannot be built.
            try
            {
                wrapper = new TakeCaptureSourceDegradingMotionCapture(motionCaptureSource,
                    VideoDevice.VideoSource.AngleOrName);
            }
            catch
            {
                motionCaptureSource.Dispose();
                throw;
            }
            yield return wrapper;
        }
    }
    private string GetCameraAngleDisplayName()
    {
        // Mobile and UVC cameras show only the DisplayName; all other angles show "Angle (DisplayName)".
        if (VideoDevice.VideoSource.CameraAngle is
            CameraAngleEnum.Mobile or CameraAngleEnum.UVC) return VideoDevice.VideoSource.DisplayName;
        // For example, an angle "Down the Line" with display name "Cam 2" gives "Down the Line
        // (Cam 2)".
        return VideoDevice.VideoSource.Angle + " (" + VideoDevice.VideoSource.DisplayName + ")";
    }
    public void Dispose()
    {
        // The flag is read without the lock here; inside the lock it is set together with taking
        // the scope, so a StartBufferingAsync that finishes later sees it and does not store its
        // scope.
        if (_isDisposed) return;
        try
        {
            IVideoDeviceStartScope? ourScope;
            using(_syncRoot.EnterScope()){
                _isDisposed = true;
                ourScope = _startScope;
                _startScope = null;
            }
            // The scope is disposed outside the lock, after the field has been cleared.
            ourScope?.Dispose();
            // Each heuristic is disposed before the list that holds it.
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
            _motionCaptureService.Dispose();
            _videoFrameDistributor.Dispose();
            _videoFilterProcessingStateModel.Dispose();
        }
        finally
        {
            // Set again in finally so that, even if one of the disposals throws, a later Dispose
            // returns at once.
            _isDisposed = true;
        }
    }
    /// <summary>
    /// Returns null when the sink is already registered; otherwise returns a disposable that
    /// removes the sink and updates the running pool.
    /// </summary>
    public IDisposable? AddVideoSinkBuffering(IVideoSink sink)
    {
        using(_syncRoot.EnterScope())
        {
            if(_sinksBuffering.Contains(sink)) return null;
            _sinksBuffering.Add(sink);

            // With a running pool the new list is assigned at once; with a start still in flight
            // the continuation below assigns it once the start completes; with neither, the list
            // is passed to the device at the next start.
            if(_startScope?.BufferPool is not null)
            {
                _startScope.BufferPool.Sinks = _sinksBuffering;
            }
            else if(_startScopeTask is not null)
            {
                // Start still in flight: reconfigure the pool the start scope produces once it completes.
                _ = _startScopeTask.ContinueWith(t =>
                {
                    // Reading Result cannot throw here, since the continuation runs only for a
                    // start that ran to completion; a start that produced no scope leaves nothing
                    // to update.
                    IVideoBufferPool? newPool = t.Result?.BufferPool;
                    using (_syncRoot.EnterScope())
                    {
                        if (newPool is not null) newPool.Sinks = _sinksBuffering;
                    }
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
            }
        }
        // The list and sink are captured as the disposable's state; removing a sink that is no
        // longer in the list does nothing.
        return Disposable.Create((ToDislodge: _sinksBuffering, Sink: sink), v =>
        {
            using(_syncRoot.EnterScope()){
                v.ToDislodge.Remove(v.Sink);
                if(_startScope?.BufferPool is not null)
                {
                    _startScope.BufferPool.Sinks = _sinksBuffering;
                }
            }
        });
    }

    /// <summary>
    /// Returns null for a sink already registered; the list is read by the next
    /// CreateTakeCaptureSources, which passes it to the video take source.
    /// </summary>
    public IDisposable? AddVideoSinkEncoding(IVideoSink sink)
    {
        using(_syncRoot.EnterScope())
        {
            if (_sinksEncoding.Contains(sink)) return null;
            _sinksEncoding.Add(sink);
        }
        return Disposable.Create((ToDislodge: _sinksEncoding, Sink: sink), v =>
        {
            using (_syncRoot.EnterScope())
            {
                v.ToDislodge.Remove(v.Sink);
            }
        });
    }

    /// <summary>
    /// Start buffering on the device unless a start scope already exists or a start is in flight,
    /// then adopt the resulting start scope.
    /// </summary>
    public async Task StartBufferingAsync(CancellationToken ct = default)
    {
        // Checked before waiting on the gate and again after, since Dispose may run while this
        // call waits.
        if(_isDisposed) return;
        using (await _startStopGate.LockAsync())
        {
            if(_isDisposed) return;
            var createdTask = false;
            Task<IVideoDeviceStartScope?>? taskToWaitFor;
            using (_syncRoot.EnterScope())
            {
                // A new start is made only when neither a scope nor a start task exists; otherwise
                // this call waits on the existing task, so two callers share one device start.
                if(_startScope is null && _startScopeTask is null)
                {
                    createdTask = true;
                
                    // Compensate for trigger delay - launch monitor provides duration, add compensation
                    // to ensure buffer covers the actual shot window
                    var triggerDelayCompensation = ExtendCaptureBufferHelper
                        .CompensateForTriggerDelay(_hardwareSettings.LaunchMonitor.TriggerDelayMs, 
                            _hardwareSettings.LaunchMonitor.LaunchMonitor);
                    // For example, a 3 s capture duration with a compensation of 0.5 s starts the
                    // device with a 3.5 s buffer.
                    var extendedDuration = _captureDuration + triggerDelayCompensation;
                    

                    // The start is made with CancellationToken.None, so ct does not cancel it.
                    _startScopeTask = VideoDevice.StartAsync(extendedDuration,
                        _sinksBuffering, CancellationToken.None);   
                }
                taskToWaitFor = _startScopeTask;
            }
            if(taskToWaitFor is not null)
            {
                IVideoDeviceStartScope? scope;
                try
                {
                    // Every waiting caller awaits the same task, whichever call created it.
                    scope = await taskToWaitFor;
                }
                catch
                {
                    // A failed start is forgotten so the next call starts the device again.
                    using (_syncRoot.EnterScope())
                    {
                        if (ReferenceEquals(_startScopeTask, taskToWaitFor)) _startScopeTask = null;
                    }
                    throw;
                }
                bool adopted;
                using (_syncRoot.EnterScope())
                {
                    // If Dispose ran during the await the scope is not stored; only the call that
                    // created the task disposes it, so a second waiter cannot dispose it twice.
                    adopted = !_isDisposed;
                    if (adopted) _startScope = scope;
                    // A start that produced no scope is forgotten so the next call tries again.
                    if (scope is null && ReferenceEquals(_startScopeTask, taskToWaitFor)) _startScopeTask = null;
                }
                if (!adopted && createdTask && scope is not null) scope.Dispose();
            }
        }
    }

    public async Task StopBufferingAsync()
    {
        // Cleared before the disposed check and before waiting on the gate, so it is reset even
        // when the stop itself does nothing.
        BufferingStartTime = null;
        if(_isDisposed) return;
        using var _ = await _startStopGate.LockAsync();
        IVideoDeviceStartScope? ourScope;
        using(_syncRoot.EnterScope()){
            ourScope = _startScope;
            _startScope = null;
            // Clearing the task as well lets the next StartBufferingAsync start the device again.
            _startScopeTask = null;
        }
        // The scope, possibly null, is disposed when the method ends, which is after StopAsync
        // completes; StopAsync is called only if a scope was held.
        using var scopeGuard = ourScope;
        if (ourScope is not null)
            await VideoDevice.StopAsync();
    }
    
    public void UpdateAvailableData(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // Read with Volatile.Read because this runs without the lock; with no start scope the
        // interval is TimeInterval.Zero.
        var intervalBase = Volatile.Read(ref _startScope)?.GetAvailableDataInterval() ?? TimeInterval.Zero;
        AvailableDataInterval = intervalBase;

        var isSpanning = intervalBase.Spans(triggerTimeInterval);
        // Requires all three: for example, an enabled, connected device whose available data spans
        // the trigger interval gives true, but the same data on a disconnected device gives false.
        HasDataForInterval = IsEnabled && IsConnected && isSpanning;
        // Extra debug logging is written only for the MobileCamera11 source type.
        if (VideoDevice.VideoSource.Type == VideoSourceTypeEnum.MobileCamera11)
        {
            Log.Video.Debug($"UpdateAvailableData[MobileCamera]: available=[{intervalBase.Start.TotalMilliseconds:F0},{intervalBase.End.TotalMilliseconds:F0}], trigger=[{triggerTimeInterval.Start.TotalMilliseconds:F0},{triggerTimeInterval.End.TotalMilliseconds:F0}], spans={isSpanning}, IsEnabled={IsEnabled}, IsConnected={IsConnected}");
        }
    }

    public void UpdateProblemHeuristics(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // Every heuristic is updated before any result is read, so HasProblem reflects this
        // update's state.
        foreach (var problemDetector in ProblemHeuristicsSourceList.Items)
        {
            problemDetector.Update(triggerTimeInterval, triggerTime);
        }
        // A disabled device never reports a problem, whatever its heuristics detect.
        HasProblem = IsEnabled && ProblemHeuristicsSourceList.Items.Any(v => v.IsProblemDetected);
    }
    public override string ToString()
    {
        // The video source is cast to VideoSourceIdentifier and formatted inside the class name.
        return $"CaptureModelSourceVideo({((VideoSourceIdentifier)VideoDevice.VideoSource)})";
    }

}
