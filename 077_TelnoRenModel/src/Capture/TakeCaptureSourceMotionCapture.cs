/*
 * Turns the frames of one camera into motion-capture keypoint data for a take. The constructor
 * stores its services, builds the pose detection settings and keeps the capture duration current
 * through a subscription. GatherDataAsync asks the camera start scope for the frames of the
 * capture interval. SerializeDataAsync runs motion capture over those frames into a temp file, and
 * SaveDataAsync moves that file into the take's data folder and records it on the hardware data.
 * The start scope is released once, by whichever of GatherDataAsync's finally block or Dispose
 * runs first.
 */
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MelraLin.Video.ML.Helpers;
using System.IO;
using System.Reactive.Linq;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;


namespace TelnoRen.Model.Capture;

internal sealed class TakeCaptureSourceMotionCapture : TakeCaptureSourceBase
{
    /// <summary>
    /// Holds the parameters subscription; Dispose ends it.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    private readonly ICaptureSettings _captureSettings;
    private readonly DateTimeOffset _captureStart;
    private readonly ICaptureModelSourceVideo _source;
    private readonly TimeInterval _captureTimeInterval;
    private readonly IFileStorageService _fileStorageService;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly Ref<IMotionCaptureService> _motionCaptureService;
    private readonly IActiveStudentService _activeStudentService;
    private readonly PersonPoseDetectConfig _detectConfig;
    /// <summary>
    /// Camera handle shared by the gather path and Dispose; only ReleaseStartScope disposes it.
    /// </summary>
    private Ref<IVideoDeviceStartScope> _startScope;
    // Exactly-once release of the start scope. 0 = not released, 1 = released.
    private int _startScopeReleased;
    /// <summary>
    /// Guards Dispose the same way _startScopeReleased guards the scope release, so repeated
    /// Dispose calls do nothing.
    /// </summary>
    private int _isDisposed;

    /// <summary>
    /// Stays zero until the parameters observable emits; it feeds the frame request's time limit in
    /// GatherDataAsync.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;

    public TakeCaptureSourceMotionCapture(
        ICaptureModelSourceVideo source,
        Ref<IVideoDeviceStartScope> startScope,
        TimeInterval captureTimeInterval,
        IFileStorageService fileStorageService,
        ICaptureSettings captureSettings,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        ITakeDataFilesService takeDataFiles,
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        Ref<IMotionCaptureService> motionCaptureService,
        ActivityEnum activity,
        IActiveStudentService activeStudentService)
    {
        _source = source;
        _startScope = startScope;
        _captureTimeInterval = captureTimeInterval;
        _fileStorageService = fileStorageService;
        // Taken at construction, so the time logged at the end of SaveDataAsync covers the whole
        // capture, serialize and save sequence.
        _captureStart = DateTimeOffset.Now;
        _captureSettings = captureSettings;
        _takeDataFiles = takeDataFiles;
        _motionCaptureService = motionCaptureService;
        _activeStudentService = activeStudentService;

        // If any step below throws, Dispose releases the start scope and any subscription already
        // made before the exception is rethrown.
        try
        {
            if (captureTimeInterval == default)
            {
                throw new ArgumentException(nameof(captureTimeInterval));
            }

            // Detection runs on every frame, and the person selection strategy depends on the
            // activity. The two thresholds are read once here, so later changes to the settings
            // model do not reach this source.
            _detectConfig = new PersonPoseDetectConfig(
                new EveryFrameDetectionStrategy(),
                ActivityToPersonSelectionStrategyHelper.ToSelectionStrategy(activity),
                motionCaptureSettingsModel.DetectionConfidenceThreshold.Value,
                motionCaptureSettingsModel.JointConfidenceThreshold.Value);


            // Added to _cds so the subscription lives exactly as long as this source.
            currentCaptureParametersModel.CurrentCaptureParameters.Subscribe( parameters =>
            {
                _captureDuration = parameters.CaptureDuration;
            })
                .AddTo(_cds);

            // Emits an empty string when the models are not loading and the wait message while
            // they load.
            Info = source.MotionCaptureEncodingModel.IsLoading
                .Select(v => !v ? string.Empty : "Motion Capture models are loading, please wait (up to 20 minutes...)");
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public override string Identifier => "Motion Capture " + ((VideoSourceIdentifier)_source.VideoDevice.VideoSource).ToStringId();

    public override IObservable<string> Info { get; }

    public override string Name => "Motion Capture (" + _source.VideoDevice.VideoSource.AngleOrName + ")";

    public override string DetailedName => "Motion Capture " + _source.VideoDevice.VideoSource.Name;

    public override bool SupportsProgress => true;

    public override async Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan> gatherProgressDuration, IProgress<double> gatherProgress, CancellationToken cancellationToken)
    {
        using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        IVideoDeviceStartScope? startScope = null;
        try
        {
            if (!_startScope.HasValue)
            {
                throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown);
            }

            // From here startScope is set, so the catch filters can test it. The frame request
            // gets the capture duration plus VideoCaptureTimeout as its limit, e.g. 5 s plus 10 s
            // gives 15 s.
            startScope = _startScope.Value;

            // The camera handle may already have been released explicitly. Fail the
            // take with a capture error instead of requesting frames from a pool
            // that is no longer there.
            if (IsReleased(startScope))
            {
                // A pending cancellation is reported as cancellation rather than as a capture
                // failure.
                cancellationToken.ThrowIfCancellationRequested();
                Log.Model.Warn("The camera start scope was released while the take was gathering, so there is no buffer pool to read.");
                throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown);
            }

            using Ref<IVideoFramesForInterval> videoFramesForInterval = await startScope.RequestVideoFramesForInterval(
                _captureTimeInterval,
                _captureDuration + _captureSettings.VideoCaptureTimeout,
                cts,
                gatherProgressDuration,
                gatherProgress);

            // The using disposes the local reference when the method returns, so the returned data
            // carries its own shared reference to the frames.
            return new TakeCaptureDataVideo(_captureTimeInterval, videoFramesForInterval.Share());
        }
        catch (ObjectDisposedException) when (cancellationToken.IsCancellationRequested)
        {
            // This filter comes first, so a disposal caused by cancellation surfaces as
            // OperationCanceledException even when the scope was also released.
            // OperationCanceledException is not an ObjectDisposedException, so the next filter
            // never sees it.
            throw new OperationCanceledException(cancellationToken);
        }
        catch (ObjectDisposedException objectDisposed) when (IsReleased(startScope!))
        {
            // Releasing the camera start scope while the take is still gathering
            // disposes the buffer pool mid-capture. The take fails cleanly instead
            // of showing an unrelated pool ObjectDisposedException.
            try
            {
                Log.Model.Warn(objectDisposed, $"The camera start scope was released while the take was gathering ({objectDisposed.ObjectName}), so the take has no frames from this camera.");
            }
            catch
            {
                // Surfacing the failure must not fail because the diagnostics could not be written.
            }

            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown, objectDisposed);
        }
        catch (VideoException videoException) when (videoException.ErrorType == VideoErrorEnum.CaptureFailed)
        {
            // Each handled video error type maps to a take reason. Any other VideoException
            // propagates unchanged.
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.CaptureFailed, videoException);
        }
        catch (VideoException videoException) when (videoException.ErrorType == VideoErrorEnum.NotValidDevice)
        {
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Unknown, videoException);
        }
        catch (VideoException videoException) when (videoException.ErrorType == VideoErrorEnum.RequestedInsufficientData)
        {
            throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.RequestedInsufficientData, videoException);
        }
        finally
        {
            // Runs on success and on failure, so the camera handle is given up after one gather
            // attempt.
            ReleaseStartScope();
        }
    }

    // Whether the camera start scope has surrendered its buffer pool, i.e. whether
    // its explicit release has run concurrently with a take.
    private static bool IsReleased(IVideoDeviceStartScope startScope) => startScope != null
        && startScope.BufferPool == null;

    // Releases the start scope exactly once; later calls are no-ops.
    private void ReleaseStartScope()
    {
        // Only the caller that swaps 0 to 1 disposes, so Dispose and GatherDataAsync racing on
        // different threads still release the scope once.
        if (Interlocked.Exchange(ref _startScopeReleased, 1) == 0)
        {
            _startScope.Dispose();
        }
    }

    /// <summary>
    /// Runs the file move and the record update on the thread pool, observing ct before start.
    /// </summary>
    public override Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, ISession session, DateTime captureDate, IProgress<double> progress, CancellationToken ct)
    {
        return Task.Run(() =>
        {
            // Serialized data that is not a file, such as the empty result from
            // SerializeDataAsync, is skipped without saving anything.
            if (serializedData is not TakeSerializedDataFile tempDataFile)
            {
                return;
            }

            var outputFile = tempDataFile.File;

            // The destination path is derived from the session date, student, capture date and
            // camera source.
            var destinationFile = _takeDataFiles.GetMotionCaptureDataFilePath(session.Date, student, captureDate, _source.VideoDevice.VideoSource);

            // Track the files as soon as they exist, so a failure later in the batch
            // can remove the files already saved instead of stranding them.
            var movedFiles = new List<FileInfo>();

            try
            {
                destinationFile.Directory!.Create();
                // Tracked before the move, so a move that fails partway still has its destination
                // cleaned up.
                movedFiles.Add(destinationFile);
                outputFile.MoveToWithData(destinationFile);

                // The write scope is held only while the record is added and is released when this
                // block ends.
                using var hardwareData = dataHolderWriteScope();
                var motionCaptureData = new MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture
                {
                    DataFilePathAbsolute = destinationFile.FullName,
                    HardwareData = hardwareData.Resource,
                };
                hardwareData.Resource.MotionCaptures.Add(motionCaptureData);
            }
            catch
            {
                // Undoes the file work for this batch and then rethrows the original failure.
                RemovePartiallySavedFiles(movedFiles);
                throw;
            }

            // Elapsed seconds since construction with one decimal, e.g. 12.34 s is logged as 12.3.
            Log.Model.Debug($"MotionCapture complete at {((DateTimeOffset.Now - _captureStart).TotalSeconds.ToString("#0.0"))} seconds.");
        }, ct);
    }

    public override async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double> progress, DateTime captureStart, CancellationToken ct)
    {
        // The linked source is disposed at method end; capture and save themselves are given ct.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        // Requires the data produced by GatherDataAsync; any other type throws
        // InvalidCastException.
        var videoData = (TakeCaptureDataVideo)capturedData;

        var tempFile = new FileInfo(_fileStorageService.GetNewTempFilePath());

        // The clip file name is built from the student's full name, so a null name stops
        // serialization before capture starts.
        ArgumentNullException.ThrowIfNull(_activeStudentService.ActiveStudent.FullName);

        var videoClipFileName = FileStorageService.GetVideoClipFileName(_activeStudentService.ActiveStudent.FullName, _source.VideoDevice.VideoSource, captureStart);
        var motionCaptureData = await _motionCaptureService.Value.CaptureMotionDataForFrames(videoData.VideoCaptureData.Value.VideoFrames.Share(), videoClipFileName, captureStart, videoData.Duration, progress, _detectConfig, ct).ConfigureAwait(false);

        // With no keypoints, no file is written, and SaveDataAsync later skips the empty result.
        if (motionCaptureData.Keypoints.Count == 0)
        {
            Log.Model.Debug($"Motion capture data is empty for {Identifier}.");
            return new TakeSerializedDataEmpty();
        }

        // The file write runs on the thread pool, and the resulting file becomes the input that
        // SaveDataAsync moves.
        return new TakeSerializedDataFile(await Task.Run(() => _takeDataFiles.SaveMotionCaptureDataToFile(motionCaptureData, tempFile), ct).ConfigureAwait(false));
    }

    public override void Dispose()
    {
        // _isDisposed goes 0 -> 1 once, so only the first call releases anything.
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
        {
            return;
        }

        // Does nothing to the scope if GatherDataAsync already released it.
        ReleaseStartScope();
        _cds.Dispose();
    }

    // Removes only files this batch created; a file that cannot be removed is logged.
    private static void RemovePartiallySavedFiles(List<FileInfo> movedFiles)
    {
        // Every file is attempted. A failed deletion is only logged, so the caller's original
        // exception is the one that propagates.
        foreach (var movedFile in movedFiles)
        {
            try
            {
                movedFile.DeleteIfExists();
            }
            catch (Exception exception)
            {
                Log.Model.Warn(exception, $"Could not remove the partially saved motion capture file {movedFile.FullName}");
            }
        }
    }
}
