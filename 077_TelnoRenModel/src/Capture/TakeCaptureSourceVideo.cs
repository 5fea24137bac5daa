/*
 * Captures, encodes and stores one camera's video for a take. GatherDataAsync asks the camera's
 * start scope for the frames inside the capture interval and wraps them in TakeCaptureDataVideo.
 * The start scope is released when that call ends, or on Dispose, whichever comes first.
 * SerializeDataAsync encodes the frames to a file in the temp directory under a stall watchdog and
 * also collects the frame timestamps. SaveDataAsync then moves that file to its take path, writes
 * an optional timestamps file, builds a VideoClip with calibration and lens correction under the
 * hardware data write lock, makes a thumbnail and adds the clip under a second lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Persistence.DB.Helpers;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using UnitsNet;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Encoding;
using Task = System.Threading.Tasks.Task;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace TelnoRen.Model.Capture;

internal sealed class TakeCaptureSourceVideo : TakeCaptureSourceBase
{
    private readonly ISettingsModel _settingsModel;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly DateTime _captureStart;
    private readonly CaptureModelSourceVideo _source;
    /// <summary>
    /// Camera start scope for this take; disposed by ReleaseStartScope, which both the end of the
    /// gather and Dispose call.
    /// </summary>
    private Ref<IVideoDeviceStartScope> _startScope;
    /// <summary>
    /// 0 until the first release, then 1. Set with Interlocked.Exchange so that a gather finishing
    /// while Dispose runs still disposes _startScope only once.
    /// </summary>
    private int _startScopeReleased;
    private readonly TimeInterval _captureTimeInterval;
    private readonly TimeSpan _triggerTime;
    private readonly DirectoryInfo _tempDir;
    private readonly IReadOnlyList<IVideoSink> _sinksEncoding;
    private readonly IVideoDeviceModelDevice _videoDevice;
    private readonly IVisualizationCalibrationSerializationService _visualizationCalibrationSerializationService;
    private readonly VideoEncoderService _videoEncoderService;
    private readonly TimeProvider _timeProvider;
    private readonly IVideoFilterProcessingStateModel _videoFilterProcessingStateModel;
    /// <summary>
    /// Kept current by the capture parameters subscription and added to VideoCaptureTimeout to
    /// bound the gather. It stays zero until that observable emits.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;
    /// <summary>
    /// Holds the capture parameters subscription so that Dispose ends it.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    /// <summary>
    /// Backs Info; a BehaviorSubject hands each new subscriber its latest value at once. Disposed
    /// in Dispose.
    /// </summary>
    private readonly BehaviorSubject<string> _info = new(string.Empty);
    private bool _isDisposed;
    
    /// <summary>
    /// How long a video encoding request may wait for one of the encoder threads.
    /// </summary>
    internal static readonly TimeSpan EncoderQueueTimeout = TimeSpan.FromMinutes(3);

    /// <summary>
    /// Checks the required arguments, stamps the capture start from the time provider (the system
    /// clock when none is given) and starts following the capture duration.
    /// </summary>
    public TakeCaptureSourceVideo(CaptureModelSourceVideo source, Ref<IVideoDeviceStartScope> startScope, TimeInterval captureTimeInterval, TimeSpan triggerTime, IVideoDeviceModelDevice videoDevice, ISettingsModel settingsModel, ITakeDataFilesService takeDataFiles, DirectoryInfo tempDir, IReadOnlyList<IVideoSink> sinksEncoding, ICurrentCaptureParametersModel currentCaptureParametersModel, IVisualizationCalibrationSerializationService visualizationCalibrationSerializationService, VideoEncoderService videoEncoderService, IVideoFilterProcessingStateModel videoFilterProcessingStateModel, TimeProvider timeProvider = null)
    {

        // A default interval is rejected up front, since the gather requests frames for exactly
        // this interval.
        if (captureTimeInterval == default(TimeInterval))
        {
            throw new ArgumentException("captureTimeInterval");
        }

        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        ArgumentNullException.ThrowIfNull(videoEncoderService);

        _source = source ?? throw new ArgumentNullException(nameof(source));
        _startScope = startScope;
        _captureTimeInterval = captureTimeInterval;
        _triggerTime = triggerTime;
        _videoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
        _timeProvider = timeProvider ?? TimeProvider.System;
        _captureStart = _timeProvider.GetLocalNow().LocalDateTime;
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _tempDir = tempDir ?? throw new ArgumentNullException(nameof(tempDir));
        _sinksEncoding = sinksEncoding;
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService ?? throw new ArgumentNullException(nameof(visualizationCalibrationSerializationService));
        _videoEncoderService = videoEncoderService;
        _videoFilterProcessingStateModel = videoFilterProcessingStateModel ?? throw new ArgumentNullException(nameof(videoFilterProcessingStateModel));

        // Each emitted parameter set overwrites _captureDuration; the subscription stays alive
        // until Dispose through _cds.
        currentCaptureParametersModel.CurrentCaptureParameters.Subscribe(parameters =>
        {
            _captureDuration = parameters.CaptureDuration;
        }).AddTo(_cds);
    }

    public override string Identifier
    {
        // Throws InvalidCastException if the device's VideoSource is not a VideoSourceIdentifier.
        get { return ((VideoSourceIdentifier)_source.VideoDevice.VideoSource).ToStringId(); }
    }

    public override async Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan> gatherProgressDuration, IProgress<double> gatherProgress, CancellationToken cancellationToken)
    {
        // The frame request gets its own linked source: it can be cancelled on its own, and it
        // still follows the caller's token.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        IVideoDeviceStartScope startScope = null;

        try
        {
            // Without a start scope there is no camera session to read from, so the take fails
            // with reason Unknown.
            if (!_startScope.HasValue)
            {
                throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown);
            }

            startScope = _startScope.Value;

            // The start scope may already be released; then there is no buffer
            // pool to read frames from.
            if (startScope.BufferPool is null)
            {
                // If the caller already cancelled, that cancellation wins over the warning and the
                // Unknown failure.
                cancellationToken.ThrowIfCancellationRequested();
                Log.Model.Warn("The camera start scope was released while the take was gathering, so there is no buffer pool to read.");
                throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown);
            }

            // For example, a 5 s capture duration with a 10 s VideoCaptureTimeout lets the frame
            // request wait up to 15 s.
            var gatherTimeout = _captureDuration + _settingsModel.Capture.VideoCaptureTimeout;
            var dataVideo = await startScope.RequestVideoFramesForInterval(_captureTimeInterval, gatherTimeout, cts, gatherProgressDuration, gatherProgress);

            // The local result is disposed when the block exits; the returned data holds the
            // handle from dataVideo.Share() instead.
            using (dataVideo)
            {
                return new TakeCaptureDataVideo(_captureTimeInterval, dataVideo.Share(), _sinksEncoding);
            }
        }
        catch (ObjectDisposedException) when (cancellationToken.IsCancellationRequested)
        {
            // Catch filters run in order, so a disposed object seen while the caller cancels is
            // reported as cancellation, not as a released scope.
            throw new OperationCanceledException(cancellationToken);
        }
        catch (ObjectDisposedException ex) when (IsReleased(startScope))
        {
            // A start scope released during the gather leaves this take
            // without frames from this camera.
            try { Log.Model.Warn(ex, $"The camera start scope was released while the take was gathering ({ex.ObjectName}), so the take has no frames from this camera."); } catch { /* logging is best-effort during scope teardown */ }
            // IsReleased reads the local startScope, which is still null if the failure came
            // before it was assigned; then this filter is false and the exception propagates
            // unchanged.
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown, ex);
        }
        catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.NoFramesInInterval)
        {
            // No frames in the interval is reported as a false trigger. VideoExceptions of other
            // kinds than the three mapped here propagate as they are.
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.CaptureFalseTrigger, ex);
        }
        catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.CouldNotPrepareBuffers)
        {
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown, ex);
        }
        catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.HolderDisposedTimeout)
        {
            // Waiting too long for an earlier holder's disposal means a previous take still holds
            // the camera.
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.PreviousTakeStillCapturing, ex);
        }
        finally
        {
            // The camera is freed once the gather ends, also when it was
            // cancelled or failed.
            ReleaseStartScope();
        }
    }

    /// <summary>
    /// True only for a non-null scope whose buffer pool is gone.
    /// </summary>
    private static bool IsReleased(IVideoDeviceStartScope startScope) =>
        startScope is not null && startScope.BufferPool is null;

    private void ReleaseStartScope()
    {
        if (Interlocked.Exchange(ref _startScopeReleased, 1) == 0)
        {
            // Only the caller that swaps 0 to 1 disposes; later calls do nothing.
            _startScope.Dispose();
        }
    }

    /// <summary>
    /// Takes a TakeSerializedDataNoVideo as nothing to save and accepts only
    /// TakeSerializedDataFileVideo otherwise. The encoded file moves to the take's video path, and
    /// the resulting clip is attached to the hardware data.
    /// </summary>
    public override async Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, ISession session, DateTime captureDate, IProgress<double> progress, CancellationToken ct)
    {
        if (serializedData is TakeSerializedDataNoVideo)
        {
            return;
        }

        if (serializedData is not TakeSerializedDataFileVideo data)
        {
            throw new ArgumentException("Data is not of the correct type", nameof(serializedData));
        }

        // The target path is built from the session date, the student, the capture date, the temp
        // file's extension and the video source.
        var newFilePath = _takeDataFiles.GetVideoDataFilePath(session.Date, student, captureDate, data.File.Extension, data.VideoSource);

        // Write timestamps file if setting is enabled
        if (_settingsModel.Capture.WriteVideoFrameTimestamps)
        {
            // For example, "D:\takes\clip.mp4" gives "D:\takes\clip-timestamps.txt".
            var timestampsPath = WithFileNameSuffix(newFilePath.FullName, "-timestamps", ".txt");
            // The directory must exist here, since the timestamps file is written before the video
            // is moved.
            newFilePath.Directory.Create();
            await System.IO.File.WriteAllTextAsync(timestampsPath, data.TimeStampsFileData, ct);
        }

        newFilePath.Directory.Create();
        data.File.MoveToWithData(newFilePath);

        VideoClip videoClip;
        // First write scope: the clip is built while the hardware data is locked, because it is
        // linked to that resource.
        using (var hardwareDataWriteScopeLock = dataHolderWriteScope())
        {
            videoClip = data.VideoSource.ToEntity(newFilePath.FullName);
            videoClip.HardwareData = hardwareDataWriteScopeLock.Resource;
            videoClip.ForceVectorCalibration = GetCurrentCalibration(data);
            videoClip.LensIntrinsicsCorrection = GetCurrentLensCorrection(data);
            // When the serialized data did not record whether the colour correction matrix was
            // applied, the source's current filter setting decides.
            videoClip.CcmAppliedDuringCapture = data.CcmAppliedDuringCapture ?? data.VideoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Enabled;

            // Persist the clock anchor so clip playback can realign the
            // video clock with the data clock.
            if (data.Frame0ClockTimeUs is { } anchorUs)
            {
                // The trigger time goes from ticks to microseconds: 1.5 s is 15,000,000 ticks,
                // divided by 10 ticks per microsecond gives 1,500,000.
                videoClip.ClockAnchorUs = anchorUs;
                videoClip.TriggerDesktopTimeUs = _triggerTime.Ticks / TimeSpan.TicksPerMicrosecond;
            }
        }

        // Generate and cache thumbnail for the new video clip
        await ThumbnailHelper.UpdateVideoClipThumbnailAsync(videoClip, ct);

        // Seconds elapsed since this source was constructed.
        Log.Model.Debug($"VideoCaptureComplete at {(DateTime.Now - _captureStart).TotalSeconds:#0.0} seconds.");
        
        using (var hardwareDataWriteScopeLock = dataHolderWriteScope())
        {
            // Second write scope: the clip joins Videos only after its thumbnail step has
            // finished.
            hardwareDataWriteScopeLock.Resource.Videos.Add(videoClip);
        }
    }

    /// <summary>
    /// Copies the source's lens intrinsics into an entity. It returns null when the filter is
    /// missing or disabled, or when both coefficient lists have no nonzero value.
    /// </summary>
    private MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.LensIntrinsicsCorrection GetCurrentLensCorrection(TakeSerializedDataFileVideo data)
    {
        var lensIntrinsics = data.VideoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings;
        if (lensIntrinsics is null || !lensIntrinsics.Enabled)
        {
            return null;
        }

        // Any on an empty list is false, so two empty lists also count as no correction.
        if (!lensIntrinsics.CameraMatrix.Any(value => value != 0d) && !lensIntrinsics.DistortionCoefficients.Any(value => value != 0d))
        {
            return null;
        }

        // ListIndex keeps each value's position in the source list, so the order can be rebuilt
        // from the entity rows.
        var cameraMatrix = lensIntrinsics.CameraMatrix
            .Select((value, i) => new LensIntrinsicsCorrectionCameraMatrix
            {
                ListIndex = i,
                Value = value
            })
            .ToList();

        var distortionCoefficients = lensIntrinsics.DistortionCoefficients
            .Select((value, i) => new LensIntrinsicsCorrectionDistortionCoefficients
            {
                ListIndex = i,
                Value = value
            })
            .ToList();

        return new MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.LensIntrinsicsCorrection()
        {
            CameraMatrix = cameraMatrix,
            DistortionCoefficients = distortionCoefficients
        };
    }

    /// <summary>
    /// Builds a force vector calibration entity from the camera's view calibration, or returns null
    /// when none exists or it is not calibrated.
    /// </summary>
    private MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibration GetCurrentCalibration(TakeSerializedDataFileVideo data)
    {
        var activeStationId = _settingsModel.Station.ActiveStationId;

        // With an active station set, the station-specific calibration for this camera is used;
        // otherwise the lookup is by camera alone.
        var viewCalibration = activeStationId != Guid.Empty
            ? _visualizationCalibrationSerializationService.GetCalibrationForCamera(data.VideoSource.Identifier, activeStationId)
            : _visualizationCalibrationSerializationService.GetCalibrationForCamera(data.VideoSource.Identifier);
        if (viewCalibration is null || !viewCalibration.IsCalibrated)
        {
            return null;
        }

        // Each view calibration point becomes one entity point, in the same order.
        var points = viewCalibration.Points.Select(point => new MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibrationPoint(point)).ToList();
        var calibration = new MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibration()
        {
            OriginX = viewCalibration.Origin.X,
            OriginY = viewCalibration.Origin.Y,
            Points = points,
            LastUpdate = DateTime.Now
        };

        return calibration;
    }

    /// <summary>
    /// Encodes the gathered frames into a temp file while a watchdog cancels the encode if it waits
    /// or stalls too long. A watchdog trip becomes a TimeoutException; caller cancellation and
    /// other failures are logged and rethrown.
    /// </summary>
    public override async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double> progress, DateTime captureStart, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var dataVideo = (TakeCaptureDataVideo)capturedData;
        // The encoder works on its own shared handle of the frames.
        var box = dataVideo.DataVideo.Share()!;
        // The wrapper tracks encoding activity for the stall watchdog; the
        // camera label is for its log lines only.
        // A request submitted while other encodes still run waits for an
        // encoder thread. Bound that wait.
        var encodeTimeout = _settingsModel.Capture.VideoEncodeStallTimeout;
        // The queue wait is never shorter than EncoderQueueTimeout: with a 60 s stall timeout it
        // is 3 min, with a 5 min stall timeout it is 5 min.
        var queueTimeout = encodeTimeout > EncoderQueueTimeout ? encodeTimeout : EncoderQueueTimeout;
        using var watchdog = new EncodeStallWatchdog(queueTimeout, encodeTimeout, encodeTimeout, _timeProvider, DescribeBusyEncodes);
        var cameraLabel = $"{_videoDevice.VideoSource.Name} ({_videoDevice.VideoSource.AngleOrName})";
        // This one object is handed to the encoder both as progress sink and as pass observer, so
        // the watchdog sees queueing, start and frame events.
        var encodeProgress = new StallWatchedProgress(progress, watchdog, cameraLabel);
        // One tick value per line, in frame order, read before the encoder takes over the frames.
        var timeStampsFileData = string.Join(Environment.NewLine, dataVideo.DataVideo.Value.VideoFrames.Select(v => v.Value.MediaTimeStart.Ticks.ToString()));

        EncodedVideoFile encodedFile;
        long? frame0ClockTimeUs;
        Task<EncodedVideoFile> encodeTask = null;
        try
        {
            encodeTask = _videoEncoderService.EncodeToFilesAsync(box, TimeSpan.Zero, _tempDir, encodeProgress, _videoFilterProcessingStateModel, encodeProgress, cts.Token);

            // When the watchdog fires it cancels the linked token. The await below then ends with
            // OperationCanceledException, and the catch tells a watchdog trip from caller
            // cancellation by Tripped.
            using var tripRegistration = watchdog.Token.Register(cts.Cancel);
            try
            {
                encodedFile = await encodeTask.WaitAsync(cts.Token);
            }
            finally
            {
                // The watchdog is disposed as soon as the wait ends, whether it succeeded or not;
                // the using declaration disposes it again at method exit.
                watchdog.Dispose();
            }

            // The encoder API records no clock anchor for frame 0.
            frame0ClockTimeUs = null;
        }
        catch (OperationCanceledException ex)
        {
            // Tripped tells a watchdog timeout apart from the caller's own cancellation.
            var watchdogFired = watchdog.Tripped;
            Log.Model.Warn($"{(watchdogFired ? $"{cameraLabel}: no video encoding progress (last {encodeProgress.LastReported:P0}), timed out" : $"{cameraLabel}: {ex.GetType().Name} while waiting")}.");

            // An encode that finished after the wait gave up leaves no file behind.
            if (encodeTask is { IsCompletedSuccessfully: true })
            {
                DeleteEncodedFile(encodeTask.Result.File);
            }

            if (watchdogFired)
            {
                // StallTimeout logs and returns the exception; it is thrown here.
                throw StallTimeout(watchdog, encodeProgress, ex);
            }
            // Caller cancellation propagates as the original OperationCanceledException.
            throw;
        }
        catch (Exception ex)
        {
            // Failures other than cancellation are logged with the last progress reached, then
            // rethrown.
            Log.Model.Warn(ex, $"{cameraLabel}: encoding failed after {encodeProgress.LastReported:P0}.");
            throw;
        }

        var filePath = encodedFile.File.FullName;

        // The clock anchor is passed as null from this path.
        return new TakeSerializedDataFileVideo(new(filePath), _videoDevice.VideoSource, timeStampsFileData, frame0ClockTimeUs, encodedFile.ColorCorrectionMatrixApplied);
    }

    /// <summary>
    /// Picks a message by the watchdog stage at the time it tripped: never started, started with no
    /// first frame, or stalled after some progress.
    /// </summary>
    private static TimeoutException StallTimeout(EncodeStallWatchdog watchdog, StallWatchedProgress progress, Exception innerException)
    {
        string message;
        switch (watchdog.CurrentStage)
        {
            case EncodeStallWatchdog.Stage.Waiting:
                // The watchdog's own trip note is preferred; a fresh description of the busy
                // encodes is used only when it has none.
                message = DescribeNeverStarted(watchdog, watchdog.TripNote ?? DescribeBusyEncodes());
                break;
            case EncodeStallWatchdog.Stage.Started:
                message = FormattableString.Invariant($"The video encode started but encoded no frame within {watchdog.FirstFrameTimeout.TotalSeconds:0} s. ") + DescribeWait(watchdog);
                break;
            default:
                message = FormattableString.Invariant($"The video encode encoded no frame for {watchdog.StallTimeout.TotalSeconds:0} s, after reaching {progress.LastReported:P0}.");
                break;
        }

        Log.Model.Warn(message);
        return new TimeoutException(message, innerException);
    }

    private static string DescribeNeverStarted(EncodeStallWatchdog watchdog, string busyEncodes)
    {
        // No preparation time means the encode was still preparing when the queue timeout ran out.
        if (watchdog.PreparationTime is null)
        {
            return FormattableString.Invariant($"The video encode never started: preparing the encoder took more than {watchdog.QueueTimeout.TotalSeconds:0} s.");
        }

        return FormattableString.Invariant($"The video encode never started: no encoder thread became free within {watchdog.QueueTimeout.TotalSeconds:0} s, {busyEncodes}. ") + DescribeWait(watchdog);
    }
    
    private static string DescribeBusyEncodes() =>
        FormattableString.Invariant($"{RunningEncodes.Default.Count} encodes busy ({RunningEncodes.Default.Describe(6)})");

    private static string DescribeWait(EncodeStallWatchdog watchdog) =>
        FormattableString.Invariant($"Preparing took {watchdog.PreparationTime?.TotalSeconds ?? 0:0.0} s, then it waited {watchdog.QueueWait?.TotalSeconds ?? 0:0.0} s for an encoder thread.");

    /// <summary>
    /// Best-effort: a failed delete is logged and not rethrown, so the original cancellation or
    /// timeout still propagates.
    /// </summary>
    private static void DeleteEncodedFile(FileInfo file)
    {
        try
        {
            if (System.IO.File.Exists(file.FullName))
            {
                System.IO.File.Delete(file.FullName);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, $"Could not delete the encoded file of a cancelled or stalled encode: {file}");
        }
    }

    /// <summary>
    /// Forwards encoder progress to the caller and turns each report, submission and start into a
    /// watchdog event.
    /// </summary>
    private sealed class StallWatchedProgress : IProgress<double>, IEncodePassObserver
    {
        /// <summary>
        /// Queue waits shorter than this are not logged on start.
        /// </summary>
        private static readonly TimeSpan LongQueueWait = TimeSpan.FromSeconds(1);

        private readonly IProgress<double> _progress;
        private readonly EncodeStallWatchdog _watchdog;
        private readonly string _cameraLabel;

        public StallWatchedProgress(IProgress<double> progress, EncodeStallWatchdog watchdog, string cameraLabel)
        {
            _progress = progress;
            _watchdog = watchdog;
            _cameraLabel = cameraLabel;
        }

        public double LastReported { get; private set; }

        public void Report(double value)
        {
            // For example, a report of 0 marks a pass starting, while 0.25 counts as a frame
            // encoded and resets the stall clock.
            LastReported = value;

            // A 0.0 is a pass starting; anything above counts as encoding output.
            if (value <= 0)
            {
                _watchdog.PassStarting();
            }
            else
            {
                _watchdog.FrameEncoded();
            }

            // The caller's progress sink is optional.
            _progress?.Report(value);
        }

        public void Submitted()
        {
            _watchdog.Submitted();
            Log.Model.Info(FormattableString.Invariant($"{_cameraLabel}: the encode is queued for an encoder thread after {_watchdog.PreparationTime?.TotalSeconds ?? 0:0.0} s of preparing; {RunningEncodes.Default.Count} encodes hold a thread now."));
        }

        public void Started()
        {
            // Logs only when the watchdog accepts the start and the queue wait is at least 1 s: a
            // 0.4 s wait stays silent, a 2.3 s wait is logged.
            if (!_watchdog.Started() || _watchdog.QueueWait is not { } wait || wait < LongQueueWait)
            {
                return;
            }

            Log.Model.Info(FormattableString.Invariant($"{_cameraLabel}: the encode got an encoder thread after waiting {wait.TotalSeconds:0.0} s."));
        }
    }

    /// <summary>
    /// Inserts the suffix before the extension and keeps the original extension when no new one is
    /// given.
    /// </summary>
    internal static string WithFileNameSuffix(string filename,string suffix, string? newExtension=null)
    {

        var filePath = Path.GetDirectoryName(filename);
        var fileBase = Path.GetFileNameWithoutExtension(filename);
        var extension = newExtension ?? Path.GetExtension(filename);

        var newFilename = Path.Combine(filePath, fileBase + suffix + extension);
        return newFilename;
    }

    /// <summary>
    /// Releases the start scope, ends the subscription and completes the info subject. A second
    /// call returns at once.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            ReleaseStartScope();
            _cds.Dispose();
            _info.Dispose();
        }
        finally
        {
            // The flag is set even if a step throws, so Dispose is never retried.
            _isDisposed = true;
        }
    }

    public override bool SupportsProgress => true;
    public override IObservable<string> Info => _info;
    /// <summary>
    /// The display name is "Video (" plus the source's AngleOrName plus ")".
    /// </summary>
    public override string Name => "Video (" + _videoDevice.VideoSource.AngleOrName + ")";
    /// <summary>
    /// A null source name gives an empty detailed name.
    /// </summary>
    public override string DetailedName => _videoDevice.VideoSource.Name ?? "";
}
