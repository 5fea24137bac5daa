/*
 * Runs person and pose detection over a recorded set of video frames and folds every result into
 * one MotionCaptureData. A capture call initializes the detector, builds a per-call
 * ProcessingContext holding frame rate, image size, model names and the first frame's time, then
 * on the thread pool optionally decodes MJPEG frames and sends the frames in batches through the
 * shared batch processing coordinator. Each batch's results are added to person boxes and
 * per-joint keypoint lists with timestamps relative to the first frame. The decoder field is
 * shared across calls and is passed by ref to VideoFilterChain.CheckAndCreateDecoderIfNeeded,
 * which can set it. A decode fault after some keypoints were captured marks the data truncated
 * instead of failing the call.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Pose;
using TelnoRen.Model.Interfaces.BatchProcessing;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Logging;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using MelraLin.Video.FFmpeg.Encoder;

namespace MelraLin.Video.ML.MotionCapture;

public sealed class MotionCaptureService : IMotionCaptureService, IDisposable
{
    #region IMotionCaptureService Members

    /// <summary>
    /// Captures motion data for the given video frames by detecting person poses.
    /// </summary>
    /// <param name="videoFrames">The video frames to process.</param>
    /// <param name="videoSourceIdentifier">The identifier of the video source.</param>
    /// <param name="captureStart">The time the motion capture starts.</param>
    /// <param name="duration">The duration of the motion capture.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <param name="personPoseDetectConfig">Defines what to output when capturing motion data.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The captured motion data.</returns>
    public async Task<MotionCaptureData> CaptureMotionDataForFrames(
        RefArray<IVideoFrame> videoFrames,
        string videoSourceIdentifier,
        DateTimeOffset captureStart,
        TimeSpan duration,
        IProgress<double> progress,
        PersonPoseDetectConfig personPoseDetectConfig,
        CancellationToken ct = default)
    {
        // The method owns the caller's frames reference and releases it on exit even if detector
        // initialization throws; all later work uses shared references taken from it.
        using var ownedFrames = videoFrames;
        try
        {
            // Initialization runs on each call; whether it succeeds or throws, IsLoading still
            // turns false through the finally block.
            await _personPoseDetectorService.InitializeAsync();
        }
        finally
        {
            _isLoading.OnNext(false);
        }

        // Detection runs on the thread pool so the caller is not blocked; the frames array is
        // released when the method leaves, whether the task succeeds, throws or never starts.
        return await Task.Run(
            async () =>
            {
                // The empty check sits inside the task, so it surfaces as a faulted task and only
                // after the detector has been initialized; the index 0 reads below need at least
                // one frame.
                if (videoFrames.Length == 0)
                {
                    throw new ArgumentException("Cannot do person detection for a take without any video frames");
                }

                // The first frame's size and transforms stand for the whole take.
                var imageSizeAfterTransforms =
                    ImageSizeHelpers.GetImageSizeAfterTransforms(
                        videoFrames[0].Value.Image.Size.Size,
                        videoFrames[0].Value.ProcessingTransforms);

                var context = CreateProcessingContext(
                        videoFrames.Length,
                        videoSourceIdentifier,
                        personPoseDetectConfig,
                        progress,
                        videoFrames[0].Value.MediaType,
                        imageSizeAfterTransforms,
                        duration,
                        captureStart);
                // Every stored timestamp is shifted by this value, so the first frame sits at 0; a
                // first frame at 5,000,000 ticks and a later joint at 5,333,333 ticks gives
                // 333,333.
                context.FirstFrameTimeTicks = videoFrames[0].Value.MediaTimeStart.Ticks;
                // The callee gets its own reference and disposes it; the outer using still holds
                // the original.
                await ProcessFramesWithCoordinator(videoFrames.Share(), context, ct);
                return context.MotionCaptureData;
            },
            ct);
    }
    #endregion

    #region Private Nested Classes

    /// <summary>
    /// Per-call state read by the batch callbacks; MotionCaptureData is filled in place as results
    /// are folded.
    /// </summary>
    private sealed class ProcessingContext
    {
        public ProcessingContext(PersonPoseDetectConfig personPoseDetectConfig, IProgress<double> progress, MotionCaptureData motionCaptureData)
        {
            PersonPoseDetectConfig = personPoseDetectConfig;
            Progress = progress;
            MotionCaptureData = motionCaptureData;
        }

        public PersonPoseDetectConfig PersonPoseDetectConfig { get; }
        public IProgress<double> Progress { get; }
        public MotionCaptureData MotionCaptureData { get; }
        public long FirstFrameTimeTicks { get; set; }
    }
    #endregion
    /// <summary>
    /// Starts as true so subscribers see loading until the first initialization attempt finishes.
    /// </summary>
    private readonly BehaviorSubject<bool> _isLoading = new(true);
    public IObservable<bool> IsLoading => _isLoading;
    private ProcessingContext CreateProcessingContext(
        int numFrames,
        string videoSourceIdentifier,
        PersonPoseDetectConfig personPoseDetectConfig,
        IProgress<double> progress,
        ImageMediaType imageMediaType,
        Size imageSizeAfterTransforms,
        TimeSpan duration,
        DateTimeOffset captureStart)
    {
        // This runs before any frame is processed, so the decoder field is settled before
        // ProcessFramesWithCoordinator checks it for null.
        VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref _mjpegDecoder, imageMediaType);
        // The average rate is the frame count over the duration in seconds: 120 frames over 2 s
        // gives 60; a zero duration yields an infinite rate rather than an exception because this
        // is floating-point division.
        var frameRate = numFrames / duration.TotalSeconds;
        var motionCaptureData = new MotionCaptureData
        {
            VideoFileName = videoSourceIdentifier,
            StartTimeTicks = captureStart.Ticks,
            DurationTicks = (float)duration.Ticks,
            AverageFrameRate = (float)frameRate,
            ImageSize = imageSizeAfterTransforms.ToImageSize(),
            PersonDetectionModel = _personPoseDetectorService.PersonModelDefinition.ModelDetailName,
            PoseDetectionModel = _personPoseDetectorService.PoseModelDefinition.ModelDetailName
        };

        return new ProcessingContext(
            personPoseDetectConfig,
            progress,
            motionCaptureData);
    }


    /// <summary>
    /// Owns videoFrames and releases it on exit; with a decoder the frames that are detected are
    /// new decoded pictures, so fewer can reach detection than came in.
    /// </summary>
    private async Task ProcessFramesWithCoordinator(
        RefArray<IVideoFrame> videoFrames,
        ProcessingContext context,
        CancellationToken ct)
    {
        using var _ = videoFrames;
        // With no decoder the frames pass through unchanged; otherwise undecodable MJPEG frames
        // are dropped here before batching.
        using var preparedFrames = _mjpegDecoder is null
            ? videoFrames.Share()
            : PrepareFramesForProcessing(
                videoFrames.Share(),
                _mjpegDecoder,
                context.MotionCaptureData.VideoFileName,
                ct);

        // Counts folded results only, for the truncation log message.
        int framesDetected = 0;
        // Records a fault raised while folding so the catch filter below can tell it apart from a
        // detection or decode fault and let it propagate.
        Exception? foldFailure = null;
        try
        {
            // The coordinator is given DetectBatch as the per-batch work, the lambda below as the
            // fold step, and the caller's progress reporter.
            await _batchProcessingCoordinator.ProcessBatchAsync<IVideoFrame, PersonPoseResult>(
            preparedFrames.Share(),
            context.Progress,
            batch => DetectBatch(context, batch),
            results =>
            {
                try
                {
                    foreach (var personPoseResult in results)
                        ProcessPersonPoseResult(personPoseResult, context);
                }
                catch (Exception ex)
                {
                    foldFailure = ex;
                    throw;
                }
                // Added only after a whole batch folds without error, so the count excludes a
                // batch that failed midway.
                framesDetected += results.Count;
            },
            ct);
        }
        // A decode fault partway through is recoverable: keep the frames already
        // folded into the motion capture data and mark it as holding fewer frames
        // than the source. Cancellation, a fold-handler fault and a failure with
        // nothing captured at all still propagate.
        catch (Exception ex) when (ex is not OperationCanceledException
                                      and not ObjectDisposedException
                                      && foldFailure is null
                                      && context.MotionCaptureData.Keypoints.Count > 0)
        {
            // The method then returns normally and the caller gets the partial data; for example a
            // fault after 180 of 300 folded frames logs "180 of 300" and keeps those 180 frames'
            // joints.
            context.MotionCaptureData.IsTruncated = true;
            Log.Video.Error(
                ex,
                $"Motion capture stopped after {framesDetected} of {preparedFrames.Length} decoded frames for {context.MotionCaptureData.VideoFileName}. Keeping the detections found so far and marking the data truncated.");
        }
    }


    /// <summary>
    /// Owns the batch reference; ToArray forces a lazy result sequence to run before the using
    /// releases the batch.
    /// </summary>
    private PersonPoseResult[] DetectBatch(
        ProcessingContext context,
        RefArray<IVideoFrame> batch)
    {
        using var _ = batch;
        return _personPoseDetectorService
            .DetectBatch(batch.Share(), context.PersonPoseDetectConfig)
            .ToArray();
    }

    // Turn still-compressed frames into pictures a pose model can read.
    //
    // The decoder is drained after each input frame to keep the frames in order and to leave
    // the decoder free for the next one.
    internal static RefArray<IVideoFrame> PrepareFramesForProcessing(
        RefArray<IVideoFrame> frames,
        IVideoStreamDecoder decoder,
        string videoSourceIdentifier,
        CancellationToken ct)
    {
        // Takes ownership of the input array, which is released on return or failure, while
        // decoded pictures live in the new array.
        using var _ = frames;
        var prepared = new List<Ref<IVideoFrame>>(frames.Length);
        try
        {
            for (var i = 0; i < frames.Length; i++)
            {
                ct.ThrowIfCancellationRequested();
                // Each iteration shares one frame and releases that share at the end of the pass,
                // including on continue.
                using var input = frames[i].Share();
                if (DecodeFrame(input.Share(), decoder) is { } picture)
                {
                    prepared.Add(picture);
                    continue;
                }
                // A JPEG frame the decoder could not turn into a picture has nothing to detect
                // in, so it is left out rather than failing the take. Any other frame without
                // output means the decoder itself did not deliver.
                var mediaType = input.Value.MediaType;
                // Only a frame whose media type is MJPEG may be dropped; a frame with no media
                // type or another pixel format throws.
                if (mediaType is null || mediaType.ImageFormat.PixelFormat != ImagePixelFormatEnum.MJPEG)
                    throw new InvalidOperationException(
                        "Decoder produced no output frame for the input frame.");
            }
            // If every frame was dropped there is nothing to detect in, so 10 input frames with 10
            // skipped throws here.
            if (prepared.Count == 0)
                throw new InvalidOperationException(
                    $"None of the {frames.Length} frames from {videoSourceIdentifier} decoded to a picture.");
            var skipped = frames.Length - prepared.Count;
            if (skipped > 0)
                Log.Video.Warn(
                    $"Skipped {skipped} of {frames.Length} frames from {videoSourceIdentifier} that did not decode to a picture. Motion capture is kept for the other frames.");
            // The references gathered in the list now belong to the returned array.
            return new RefArray<IVideoFrame>(prepared.ToArray());
        }
        catch
        {
            // Cancellation or any decode fault releases the pictures gathered so far before
            // rethrowing, so none is left held.
            Releases.ReleaseEachAfterFailure(prepared, 0);
            throw;
        }
    }

    /// <summary>
    /// Returns the last picture the decoder yields for this one input, or null if it yields none;
    /// owns and releases the frame reference it is given.
    /// </summary>
    private static Ref<IVideoFrame>? DecodeFrame(Ref<IVideoFrame> frame, IVideoStreamDecoder decoder)
    {
        using var _ = frame;

        // The start time of the input frame is passed on so the decoded frame keeps the time
        // of the frame that produced it.
        var mediaTimeStart = frame.Value.MediaTimeStart;

        decoder.SendFrame(frame.Share());
        Ref<IVideoFrame>? decoded = null;
        Ref<IVideoFrame>? output = null;
        try
        {
            // Drains the decoder until it stops reporting success; if one input yields two
            // pictures, the first is released and the second returned.
            while (decoder.ReceiveVideoFrame(out output, mediaTimeStart)
                   == FFEncoderCodecContext.ReceivePacketResultEnum.Success)
            {
                // Each received reference is released at the end of its pass; the kept picture is
                // a separate share taken from it.
                using var outputScope = output;
                decoded?.Dispose();
                // Cleared before the new share is taken so the catch block cannot release an
                // already disposed picture.
                decoded = null;
                decoded = outputScope.Value.Share();
            }
        }
        catch
        {
            // On a decoder fault the picture kept so far is released so only the exception leaves
            // the method.
            decoded?.Dispose();
            throw;
        }
        return decoded;
    }

    /// <summary>
    /// Uses only the first joint dictionary and the first person detection of a result, so extra
    /// people in a frame are not stored.
    /// </summary>
    private static void ProcessPersonPoseResult(
        PersonPoseResult personPoseResult,
        ProcessingContext context)
    {
        var jointDictionary = personPoseResult?.JointDictionaries.FirstOrDefault();
        // A null result or one without joints adds nothing, not even a person box.
        if (jointDictionary == null) return;

        var personDetectionResults = personPoseResult?.PersonDetectionResults;
        var personDetectionResult = personDetectionResults?.FirstOrDefault();

        if (personDetectionResult is not null)
        {
            // The person box takes its time from the first joint in the dictionary, then the same
            // first-frame shift as the joints.
            var position = jointDictionary.Values.FirstOrDefault();
            var frameTimeTicks = position.TimestampTicks;

            var personDetection = new PersonDetection
            {
                X1 = personDetectionResult.X1,
                Y1 = personDetectionResult.Y1,
                X2 = personDetectionResult.X2,
                Y2 = personDetectionResult.Y2,
                IsFullDetection = personPoseResult.IsFullDetection,
                Confidence = personDetectionResult.MaxScore,
                TimestampTicks = frameTimeTicks - context.FirstFrameTimeTicks
            };

            context.MotionCaptureData.PersonDetections.Add(personDetection);
        }

        foreach (var (key, detected) in jointDictionary)
        {
            var position = detected;
            // Turns the absolute time into time since the first frame.
            position.TimestampTicks = position.TimestampTicks - context.FirstFrameTimeTicks;

            // A linear search by joint id groups detections per joint; the first sighting of an id
            // creates its entry, later ones append.
            var keypointData = context.MotionCaptureData.Keypoints
                .FirstOrDefault(v => v.Id == (int)key);

            if (keypointData == null)
            {
                keypointData = new KeypointData { Id = (int)key };
                keypointData.Detections.Add(position);
                context.MotionCaptureData.Keypoints.Add(keypointData);
            }
            else
            {
                keypointData.Detections.Add(position);
            }
        }
    }

    #region IDisposable Members
    /// <summary>
    /// The flag makes repeated calls no-ops and is set even if a disposal throws, so a failed
    /// release is not retried.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _isLoading.Dispose();
            _personPoseDetectorService.Dispose();
            _mjpegDecoder?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion

    #region Constructor
    /// <summary>
    /// No argument is checked for null; the optional decoder passed here is disposed by this
    /// service's Dispose.
    /// </summary>
    public MotionCaptureService(IPersonPoseDetectorService personPoseDetectorService, IBatchProcessingCoordinator batchProcessingCoordinator, IVideoStreamDecoder? mjpegDecoder = null)
    {
        _personPoseDetectorService = personPoseDetectorService;
        _batchProcessingCoordinator = batchProcessingCoordinator;
        _mjpegDecoder = mjpegDecoder;
    }
    #endregion


    #region Private Fields

    private IPersonPoseDetectorService _personPoseDetectorService;
    private IBatchProcessingCoordinator _batchProcessingCoordinator;
    private bool _isDisposed;
    #endregion

    #region Managed Resources
    /// <summary>
    /// Set by the constructor or by CheckAndCreateDecoderIfNeeded and reused by later capture calls
    /// until Dispose.
    /// </summary>
    private IVideoStreamDecoder? _mjpegDecoder;
    #endregion
}
