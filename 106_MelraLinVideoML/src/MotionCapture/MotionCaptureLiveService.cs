using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Helpers;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Threads;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;

using CameraAngleEnum = MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum;

namespace MelraLin.Video.ML.MotionCapture;

public sealed partial class MotionCaptureLiveService : IMotionCaptureLiveService, IDisposable{

    private readonly IPersonPoseDetectorService _personPoseService;
    private readonly Ref<DisposableSchedulerWrapper> _scheduler;
    private IVideoStreamDecoder? _decoder;
    private volatile bool _isDisposed;
    private int _disposeStarted;
    /// <summary>
    /// Incremented and decremented on the scheduler and read by Dispose on another thread, so it is
    /// only touched through Interlocked or Volatile.
    /// </summary>
    private int _framesInFlight;
    private int _consecutiveDetectionFailures;
    private bool _detectionStopped;
    /// <summary>
    /// MinValue lets the first frame attempt detection immediately.
    /// </summary>
    private DateTimeOffset _nextDetectionAttempt = DateTimeOffset.MinValue;
    private readonly DisposableGroup _cds = new();
    private readonly Subject<Unit> _disposeSignal = new();
    private readonly BehaviorSubject<bool> _isLoadingSubject = new(false);
    private readonly BehaviorSubject<bool> _isPersonDetectedSubject = new(false);
    private readonly BehaviorSubject<Exception?> _initializationErrorSubject = new(null);
    private static readonly TimeSpan InitializationTimeout = TimeSpan.FromMinutes(2);
    private static readonly TaskObservationOptions IgnoreFailuresAfterUnsubscribe = new(null, true);
    public static readonly TimeSpan DetectionRetryDelay = TimeSpan.FromSeconds(2);

    public MotionCaptureLiveService(
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IAnalysisLiveModel liveModel,
        Ref<DisposableSchedulerWrapper> scheduler,
        IPersonPoseDetectorService personPoseService,
        IVideoFrameDistributor videoFrameDistributor,
        MotionCaptureFilteringLive.LiveFilterConfig filterConfig,
        ISportActivityModel sportActivityModel,
        MelraLin.Collect.Core.Video.IVideoSource videoSource){

        ArgumentNullException.ThrowIfNull(motionCaptureSettingsModel);
        ArgumentNullException.ThrowIfNull(liveModel);

        _scheduler = scheduler;
        _personPoseService = personPoseService ?? throw new ArgumentNullException(nameof(personPoseService));

        var filter = new MotionCaptureFilteringLive(filterConfig);

        _isLoadingSubject
            .SubCatchLog(x => videoSource.IsMotionCaptureLoading = x)
            .AddTo(_cds);

        motionCaptureSettingsModel.IsMocapEnabledInSettingsLive
            .CombineLatest(liveModel.IsRunning, (isEnabled, isRunning) => (isEnabled, isRunning))
            .Where(res => res.isEnabled)
            .Take(1) // This way we only start it once after the first activation.
            .SelectMany(v =>
            {
                // When the session is already running at the first enabled moment, warm-up is
                // skipped, and because of Take(1) it is never attempted later; the first Detect()
                // call then has to load the detector.
                if (v.isRunning) return Observable.Empty<Unit>();

                _isLoadingSubject.OnNext(true);

                // Eager warm-up: load the detector before the first Detect() call.
                // Any failure is published to InitializationError.
                return Observable.FromAsync(() => _personPoseService.InitializeAsync(), IgnoreFailuresAfterUnsubscribe)
                    .Timeout(InitializationTimeout, _scheduler.Value.Instance);
            })
            .Subscribe(
                _ => _isLoadingSubject.OnNext(false),
                e =>
                {
                    // Loading is cleared before the error is published, so listeners never see an
                    // error while still loading.
                    _isLoadingSubject.OnNext(false);
                    _initializationErrorSubject.OnNext(e);
                })
            .AddTo(_cds);

        var detectConfig = motionCaptureSettingsModel.DetectionConfidenceThreshold
            .CombineLatest(
                motionCaptureSettingsModel.JointConfidenceThreshold,
                sportActivityModel.Activity,
                (detectionConf, jointConf, activity) => (detectionConf, jointConf, activity))
            .Select(res => PersonPoseDetectConfig.DefaultForLive with
            {
                BboxSelectionStrategy = res.activity.ToSelectionStrategy(),
                ScoreCutoff = res.detectionConf,
                JointConfidenceThreshold = res.jointConf
            });

        var isVideoFormat = videoSource.WhenAnyValue(v => v.IsMotionCaptureEnabled)
            .DistinctUntilChanged();

        var framePose =
            motionCaptureSettingsModel.IsMocapAvailableAndChecked.DistinctUntilChanged()
            .CombineLatest(
                isVideoFormat,
                liveModel.IsRunning.DistinctUntilChanged(),
                videoFrameDistributor.CurrentFrame,
                detectConfig,
                (showMotionCapture, isEnabled, isRunning, frame, detectConfig) => (showMotionCapture, isEnabled, isRunning, frame, detectConfig))
            .Where(v => v.showMotionCapture)
            .TakeUntil(_disposeSignal)
            .ObserveLatestOn(_scheduler.Value.Instance)
            // Count the frames being processed so disposal can wait for them
            .Do(_ => Interlocked.Increment(ref _framesInFlight))
            .Select(v =>
            {
                // A disposed frame returns null but still reaches the decrement below, so the
                // in-flight count stays balanced.
                if(_isDisposed) return null;
                if(!v.isEnabled || !v.isRunning){
                    // Dropping the filter makes smoothing start fresh when streaming resumes,
                    // instead of blending with joints from before the pause.
                    filter = null;
                    return null;
                }

                filter ??= new MotionCaptureFilteringLive(filterConfig);

                // Both the backoff window and the stopped state report no person, so the UI does
                // not keep showing a stale detection while frames are skipped.
                if(_detectionStopped || _scheduler.Value.Instance.Now < _nextDetectionAttempt){
                    _isPersonDetectedSubject.OnNext(false);
                    return null;
                }

                // The frame may already have been released upstream; in that case it is skipped
                // without detection.
                Ref<IVideoFrame>? frame = v.frame.TryShare();
                if(!frame.HasValue)
                    return null;

                PersonPoseResult? personPose = null;
                var frameRef = frame.Value;
                try{
                    VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref _decoder, frameRef.Value.MediaType);
                    if(_decoder is not null){
                        var ptsTime = frameRef.Value.MediaTimeStart;
                        // The decoder takes ownership of the shared reference it is given, so the
                        // local reference must stay valid until the finally block below.
                        _decoder.SendFrame(frameRef.Share()); // increments ref count forward
                        Ref<IVideoFrame>? videoFrame = default;
                        // Drains every decoded frame for this input; only the pose from the last
                        // one is kept.
                        while(_decoder.ReceiveVideoFrame(out videoFrame, ptsTime) == FFmpeg.Encoder.FFEncoderCodecContext.ReceivePacketResultEnum.Success){
                            // Each decoded frame is disposed at the end of the iteration, so
                            // TryDetect gets its own shared reference.
                            using var framePoseTmp = videoFrame;
                            personPose = TryDetect(framePoseTmp.Value.Share(), v.detectConfig);
                        }
                    }
                    else{
                        personPose = TryDetect(frameRef.Share(), v.detectConfig);
                    }

                    // A null result or an empty detection list both publish false.
                    _isPersonDetectedSubject.OnNext(personPose?.PersonDetectionResults?.Count > 0);

                    var poseOne = personPose?.JointDictionaries.FirstOrDefault();
                    if(poseOne is null) return null;

                    // The raw media timestamp drives the filter's time steps, so the filter sees
                    // input timing and not processing time.
                    var filteredJointPositions = filter.FilterMotionCaptureData(poseOne, v.detectConfig.JointConfidenceThreshold, frameRef.Value.MediaTimeStart);
                    var imageSize = frameRef.Value.Image.Size.Size.GetImageSizeAfterTransforms(frameRef.Value.ProcessingTransforms);
                    var normalizedPositions = NormalizeToViewPort(filteredJointPositions, imageSize, (CameraAngleEnum)videoSource.CameraAngle);

                    var poseData = new PoseData()
                    {
                        PersonPoseResult = personPose,
                        JointPositions = normalizedPositions,
                        ImageSize = imageSize,
                    };

                    return poseData;
                }finally{
                    // Runs on every path, including the early returns, and releases the reference
                    // taken by TryShare.
                    frameRef.Dispose(); // decrements ref count
                }
            })
            // This frame's work is finished
            .Do(_ => Interlocked.Decrement(ref _framesInFlight))
            .Publish()
            .RefCount();

        // Subscribers arriving after Dispose get an empty sequence instead of a pipeline whose
        // resources are being released.
        CurrentFramePose = Observable.Defer(() => _isDisposed ? Observable.Empty<PoseData>() : framePose);
    }

    /// <summary>
    /// Runs person pose detection on a frame, tolerating execution failures. Any exception
    /// from the detection is logged and swallowed so the live stream keeps streaming without
    /// motion capture; detection is retried after <see cref="DetectionRetryDelay"/>. Only an
    /// unsupported execution provider stops detection for the session — it is not something
    /// retries can ever fix.
    /// </summary>
    private PersonPoseResult? TryDetect(Ref<IVideoFrame> frame, PersonPoseDetectConfig detectConfig){
        try{
            var result = _personPoseService.Detect(frame, detectConfig);
            if(_consecutiveDetectionFailures > 0){
                Log.Video.Info($"Live motion capture detection recovered after {_consecutiveDetectionFailures} failed attempt(s)");
                _consecutiveDetectionFailures = 0;
            }

            return result;
        }
        // Execution provider unsupported – stop this session; retries can never recover
        // and would only bury it under noisy warnings.
        catch(PlatformNotSupportedException e) when(e is not GpuNotSupportedException){
            StopDetection(e);
            return null;
        }
        catch(Exception e){
            _consecutiveDetectionFailures++;
            // Uses the same scheduler clock as the check in the frame pipeline. For example, a
            // failure at 10 s blocks detection until 12 s, and frames in between are dropped
            // without calling the detector.
            _nextDetectionAttempt = _scheduler.Value.Instance.Now + DetectionRetryDelay;

            // First failure is logged as an error; later ones at debug level
            if(_consecutiveDetectionFailures == 1){
                Log.Video.Error(e, $"Live motion capture detection failed; keeping the live stream alive and retrying in {DetectionRetryDelay.TotalSeconds:0.#} s");
            }
            else {
                Log.Video.Debug(e, $"Live motion capture detection still failing (attempt {_consecutiveDetectionFailures}); retrying in {DetectionRetryDelay.TotalSeconds:0.#} s");
            }

            return null;
        }
    }

    /// <summary>
    /// Stops live motion capture detection for this session after its execution provider
    /// turned out to be genuinely unsupported (also published to <see cref="InitializationError"/>
    /// so any UI can react). Not retried per frame — it will not start working later.
    /// </summary>
    private void StopDetection(PlatformNotSupportedException e){
        _detectionStopped = true;
        Log.Video.Warn(e, "Live motion capture cannot run with the selected execution provider; detection stays off until the motion capture settings change");
        _initializationErrorSubject.OnNext(e);
    }

    /// <summary>
    /// Wraps a subject's Subscribe in Observable.Create so that:
    /// 1. Nothing is emitted if already disposed
    /// 2. Never crashes: ObjectDisposedException results in nothing being emitted
    /// </summary>
    private IObservable<T> GuardSubjectSubscribe<T>(IObservable<T> subject){
        return Observable.Create<T>(obs => {
            // A subscription made after disposal gets nothing, not even completion.
            if (_isDisposed) return System.Reactive.Disposables.Disposable.Empty;
            try {
                return subject.Subscribe(obs);
            }
            catch (ObjectDisposedException) {
                return System.Reactive.Disposables.Disposable.Empty;
            }
        });
    }

    public IObservable<Exception?> InitializationError => GuardSubjectSubscribe(_initializationErrorSubject);
    public IObservable<PoseData?> CurrentFramePose { get; }
    public IObservable<bool> IsLoading => GuardSubjectSubscribe(_isLoadingSubject);
    /// <summary>
    /// True if a person was detected in a given frame, otherwise false.
    /// </summary>
    public IObservable<bool> IsPersonDetected => GuardSubjectSubscribe(_isPersonDetectedSubject);


    public void Dispose(){
        // Only the first caller proceeds; concurrent or repeated calls return at once.
        if(Interlocked.Exchange(ref _disposeStarted, 1) != 0)
            return;

        _isDisposed = true;
        // Ends the frame pipeline through TakeUntil before the subscriptions are torn down.
        _disposeSignal.OnNext(Unit.Default);
        _disposeSignal.OnCompleted();

        try{
            _cds.Dispose();
        }
        finally{
            // Resources are only freed once no frame is being processed.
            ReleaseAfterFrameInFlight();
        }
    }

    private void ReleaseAfterFrameInFlight(){
        // Subjects are completed before resources go, so subscribers see completion instead of an
        // error.
        _isLoadingSubject.OnCompleted();
        _isPersonDetectedSubject.OnCompleted();
        _initializationErrorSubject.OnCompleted();

        // If a frame is still being processed, release on the scheduler after it.
        Interlocked.MemoryBarrier();
        // With no frame in progress, resources are released synchronously on the calling thread.
        if(Volatile.Read(ref _framesInFlight) == 0){
            ReleaseResources();
            return;
        }

        // Queued on the same scheduler that processes frames, so the release runs after the frame
        // currently being handled.
        Scheduler.Schedule(_scheduler.Value.Instance, ReleaseResources);
    }

    /// <summary>
    /// Normalizes the joint positions to the view port for the given image size and camera angle.
    /// </summary>
    private static Dictionary<Halpe26Keypoint, Vector3?> NormalizeToViewPort(
        Dictionary<Halpe26Keypoint, Vector3?> joints, Size imageSize, CameraAngleEnum angle)
        => joints.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value is { } pos ? pos.NormalizePosition(imageSize, angle) : (Vector3?)null);
}
