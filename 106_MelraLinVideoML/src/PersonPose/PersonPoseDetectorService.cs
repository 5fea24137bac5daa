/*
 * Combines a person detector and a pose detector to turn video frames into person boxes, poses and
 * keypoint dictionaries. Single-frame Detect either runs full person detection and then pose
 * detection on each selected box, or tracks the people from its previous call by moving their
 * boxes from the last pose, so it keeps state in _lastDetectedResults between calls. DetectBatch
 * runs both detectors over a whole batch and keeps at most one person per frame, passing the picks
 * and the previous confirmed pick through BatchPersonConsistencyFilter. BeginDetectBatch and
 * EndDetectBatch split the batch work into two calls matched in FIFO order through
 * _pendingBatchQueue, so every EndDetectBatch needs an earlier BeginDetectBatch.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MelraLin.Video.ML.PersonPose.PersonSelectionStrategies;
using MelraLin.Video.ML.Pose;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using Size = MelraLin.Utils.Types.Size;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;

namespace MelraLin.Video.ML.PersonPose;

public sealed class PersonPoseDetectorService : IPersonPoseDetectorService, IDisposable
{
    private readonly IPersonDetectorService _personDetector;
    private readonly IPoseDetectorService _poseDetector;

    /// <summary>
    /// Person and pose pairs from the previous Detect call. Only Detect reads or writes this, and
    /// an empty list forces full detection on the next call.
    /// </summary>
    private readonly List<PersonAndPose> _lastDetectedResults;
    /// <summary>
    /// Set by Detect to the frame start and by DetectBatch to the last frame's start, and passed to
    /// the detection strategy in Detect.
    /// </summary>
    private TimeSpan _currentTime;
    /// <summary>
    /// Confirmed pick carried from one DetectBatch call to the next through the consistency filter.
    /// It stays null until the filter returns one, and the pipelined batch path never reads or
    /// updates it.
    /// </summary>
    private MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult? _lastBatchConfirmedPick;

    // FIFO queue of in-flight batches. BeginDetectBatch enqueues; EndDetectBatch dequeues.
    private readonly Queue<PendingBatch> _pendingBatchQueue = new();

    /// <summary>
    /// Dispose releases both detectors passed in here, so the service takes ownership of them.
    /// </summary>
    public PersonPoseDetectorService(
        IPersonDetectorService personDetector,
        IPoseDetectorService poseDetector)
    {
        _personDetector = personDetector;
        _poseDetector = poseDetector;
        _lastDetectedResults = new List<PersonAndPose>();
        _currentTime = TimeSpan.Zero;
    }

    public PersonDetectModelDefinition PersonModelDefinition => _personDetector.ModelDefinition;

    /// <summary>
    /// The person detector is initialized and awaited before the pose detector starts.
    /// </summary>
    public async Task InitializeAsync()
    {
        await _personDetector.InitializeAsync();
        await _poseDetector.InitializeAsync();
    }

    public PoseDetectModelDefinition PoseModelDefinition => _poseDetector.ModelDefinition;
    /// <summary>
    /// Begin/EndDetectBatch throw unless both detectors support pipelining.
    /// </summary>
    public bool IsPipeliningSupported => _personDetector.IsPipeliningSupported && _poseDetector.IsPipeliningSupported;

    public PersonPoseResult Detect(Ref<IVideoFrame> frame, PersonPoseDetectConfig detectConfig)
    {
        // The frame reference is released when Detect exits, including when a detector throws.
        using var _ = frame;

        _currentTime = frame.Value.MediaTimeStart;

        IReadOnlyList<MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult> persons;

        var poses = new List<PoseDetectionResult>();

        // Full detection runs when nothing is tracked or when the strategy asks for it for any
        // tracked pair. With two tracked people, a yes for either one re-detects both.
        var isPerformDetection = _lastDetectedResults.Count == 0 || _lastDetectedResults.Any(result =>
            detectConfig.DetectionStrategy.ShouldPerformFullDetection(_currentTime, result.Pose, result.Person));

        if (isPerformDetection)
        {
            persons = _personDetector.Detect(frame.Value.ShareImage(), frame.Value.ProcessingTransforms, detectConfig.ScoreCutoff);
            // Cleared only after person detection returns, so the old tracked pairs survive if
            // that call throws.
            _lastDetectedResults.Clear();

            // The selection strategy filters the raw detections against the frame size, and only
            // the boxes it returns get a pose and are tracked.
            persons = detectConfig.BboxSelectionStrategy.SelectBoundingBoxes(persons, frame.Value.MediaType.Size);

            foreach (MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult person in persons)
            {
                PoseDetectionResult poseDetectionResult = _poseDetector.Detect(
                    frame.Value.ShareImage(),
                    frame.Value.ProcessingTransforms,
                    person);

                poses.Add(poseDetectionResult);
                // If selection returned no boxes, the list stays empty and the next call runs full
                // detection again.
                _lastDetectedResults.Add(new PersonAndPose(person, poseDetectionResult, IsFullDetection: true));
            }
        }
        else
        {
            var personDetectionResults = new List<MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult>();
            // tracking the athlete while it's calling the inference on single person tracking frames;
            // loops through the person detection results and updates the bounding boxes
            for (var i = 0 ; i < _lastDetectedResults.Count ; i++)
            {
                var (oldPerson, oldPose, _) = _lastDetectedResults[i];
                // Bounds of the whole image at the origin, which the strategy uses when deriving
                // the new box from the old pose.
                var imageBoundsForPoseMatch = new RectangleF(PointF.Empty, new SizeF(frame.Value.Image!.Size.Size.Width, frame.Value.Image.Size.Size.Height));
                var newBoundingBox = detectConfig.DetectionStrategy.UpdateBoundingBox(oldPose, oldPerson, imageBoundsForPoseMatch);
                
                var poseDetectionResult = _poseDetector.Detect(
                    frame.Value.ShareImage(),
                    frame.Value.ProcessingTransforms,
                    newBoundingBox);

                poses.Add(poseDetectionResult);
                // No person detection ran, so the old score and class are kept and only the box
                // coordinates change.
                var newDetectionResult = new MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult(
                    newBoundingBox.Left, newBoundingBox.Top, newBoundingBox.Right, newBoundingBox.Bottom,
                    oldPerson.MaxScore,
                    oldPerson.MaxClass);

                // Replaced in place, so tracking never adds or drops people. Only a full detection
                // changes the count.
                _lastDetectedResults[i] = new PersonAndPose(
                    newDetectionResult,
                    poseDetectionResult,
                    IsFullDetection: false);
                personDetectionResults.Add(newDetectionResult);
            }

            persons = personDetectionResults;
        }

        // Keypoint dictionaries for every pose, all stamped with this frame's start time.
        var keypointDictionaries = poses.ToKeypointDictionary(frame.Value.MediaTimeStart);
        return new PersonPoseResult(persons, poses, keypointDictionaries, isPerformDetection);
    }

    /// <summary>
    /// Runs person detection over all frames in one call, then pose detection over one chosen box
    /// per frame, returning one result per input frame.
    /// </summary>
    public List<PersonPoseResult> DetectBatch(
        RefArray<IVideoFrame> frames,
        PersonPoseDetectConfig detectConfig)
    {
        using var _ = frames;

        if (frames.Length == 0)
            throw new InvalidOperationException("Frames array is empty.");
        // The detection strategy is not consulted after this warning, so every frame in the batch
        // gets full person detection.
        if (detectConfig.DetectionStrategy is DynamicSkippingDetectionStrategy dynamicSkippingStrategy)
        {
            Log.Video.Warn($"{dynamicSkippingStrategy} is not supported for batch detection. Defaulting to full detection.");
        }
        if (detectConfig.BboxSelectionStrategy is AllPersonSelectionStrategy allPersonStrategy)
        {
            Log.Video.Warn($"{allPersonStrategy} is not recommended for batch detection. Taking first person in the list.");
        }

        var personPoseResults = new List<PersonPoseResult>();

        // Only the last frame's time is kept. Its size also serves as the image size for box
        // selection in every frame.
        _currentTime = frames[^1].Value.MediaTimeStart;

        var imageSize = frames[^1].Value.MediaType.Size;

        // These image references are released in the finally block, whichever way the method
        // exits.
        RefArray<NativeImage> images = frames.ConvertAll(v => v.Value.ShareImage());
        try
        {
            // A frame without processing transforms gets the defaults, so the array stays aligned
            // with the frames.
            ImageProcessingTransforms[] transforms = frames
                .Select(v => v.Value.ProcessingTransforms ?? ImageProcessingTransforms.Default)
                .ToArray();

            // Batch person detection
            var personDetectionResults = _personDetector.DetectBatch(
                images.Share(),
                transforms,
                detectConfig.ScoreCutoff);

            // The detector must return one result list per frame. Otherwise this throws before any
            // index-based pairing.
            ArgumentOutOfRangeException.ThrowIfNotEqual(personDetectionResults.Length, frames.Length);

            // When no frame has a detection, each frame gets an empty result and pose detection is
            // skipped. _lastBatchConfirmedPick is then left unchanged.
            if (personDetectionResults.All(v => v.Count == 0))
            {
                personPoseResults.AddRange(frames.Select(frame => PersonPoseHelper.GetEmptyPersonPoseResult(frame.Value.MediaTimeStart)));
                return personPoseResults;
            }

            // Pick a person from each batch frame (batch processing not recommended for multi-person detection)
            MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult[] persons = personDetectionResults
                .Select(v => detectConfig.BboxSelectionStrategy
                    .SelectBoundingBoxes(v, imageSize)
                    .FirstOrDefault()) // result could be null if less than person detections
                .ToArray();

            (persons, _lastBatchConfirmedPick) = BatchPersonConsistencyFilter.Apply(
                personDetectionResults,
                persons,
                _lastBatchConfirmedPick);

            // A frame whose pick is null after selection and filtering gets RectangleF.Empty, so
            // the box array stays index-aligned with the frames.
            var personBoxes = persons.Select(person => person is not null
                ? (RectangleF)person
                : RectangleF.Empty).ToArray();

            // Batch pose detection, inputs ref incremented for next call
            var posesArray = _poseDetector.DetectBatch(images.Share(), transforms, personBoxes);
            // Pose results are paired with persons by index, so the counts must match.
            ArgumentOutOfRangeException.ThrowIfNotEqual(posesArray.Length, persons.Length);

            for (var i = 0 ; i < posesArray.Length ; i++)
            {
                var pose = posesArray[i];
                var person = persons[i];

                // Each frame gets its own single-pose keypoint dictionary with that frame's time.
                // The person in the result may be null.
                List<Dictionary<Halpe26Keypoint, Position>> keypointDictionaries = PersonPoseHelper.ToKeypointDictionary([pose], frames[i].Value.MediaTimeStart);
                personPoseResults.Add(new PersonPoseResult(
                    [person],
                    [pose],
                    keypointDictionaries,
                    IsFullDetection: true));
            }

            return personPoseResults;
        }
        finally
        {
            images.Dispose();
        }
    }
    
    /// <summary>
    /// Starts person detection preprocessing for a frame batch and queues the batch
    /// until the matching <see cref="EndDetectBatch"/> call.
    /// </summary>
    public void BeginDetectBatch(RefArray<IVideoFrame> frames, PersonPoseDetectConfig detectConfig)
    {
        // Both detectors must support split preprocessing, or the batch cannot be queued.
        if (!IsPipeliningSupported)
            throw new InvalidOperationException("Pipelining is not supported by person or pose detector");

        using var _ = frames;

        if (frames.Length == 0)
            throw new InvalidOperationException("Frames array is empty.");

        if (detectConfig.DetectionStrategy is DynamicSkippingDetectionStrategy dynamicSkippingStrategy)
        {
            Log.Video.Warn(
                $"{dynamicSkippingStrategy} is not supported for batch detection. Defaulting to full detection.");
        }
        if (detectConfig.BboxSelectionStrategy is AllPersonSelectionStrategy allPersonStrategy)
        {
            Log.Video.Warn(
                $"{allPersonStrategy} is not recommended for batch detection. Taking first person in the list.");
        }

        // These references are not released here. The queued PendingBatch owns them until
        // EndDetectBatch or Dispose releases them.
        RefArray<NativeImage> images = frames.ConvertAll(v => v.Value.ShareImage());

        ImageProcessingTransforms[] transforms = frames
            .Select(v => v.Value.ProcessingTransforms ?? ImageProcessingTransforms.Default)
            .ToArray();
        // Times are copied now because the frame references are released when this method returns.
        TimeSpan[] mediaTimes = frames.Select(v => v.Value.MediaTimeStart).ToArray();
        Size imageSize = frames[^1].Value.MediaType.Size;

        // The batch is queued before person preprocessing starts, so EndDetectBatch finds it in
        // the same order the detector received it.
        _pendingBatchQueue.Enqueue(new PendingBatch(images, transforms, mediaTimes, imageSize, detectConfig));

        _personDetector.BeginPreprocessBatch(images.Share(), transforms);
    }

    /// <summary>
    /// Completes the oldest outstanding batch started by <see cref="BeginDetectBatch"/>:
    /// reads back person results, then runs pose detection on the selected person boxes.
    /// </summary>
    public List<PersonPoseResult> EndDetectBatch(int actualBatchSize)
    {
        if (!IsPipeliningSupported)
            throw new InvalidOperationException("Pipelining is not supported by person or pose detector");

        if (_pendingBatchQueue.Count == 0)
            throw new InvalidOperationException("No pending batch. Call BeginDetectBatch first.");

        // Batches are taken oldest first, so each End call completes the batch from the earliest
        // unmatched Begin call.
        var batch = _pendingBatchQueue.Dequeue();

        try
        {
            var personPoseResults = new List<PersonPoseResult>();

            var personDetectionResults = _personDetector.EndPreprocessAndDetectBatch(
                actualBatchSize,
                batch.DetectConfig.ScoreCutoff);

            // When nothing was detected, this returns one empty result for each of the first
            // actualBatchSize frame times, and pose detection does not run.
            if (personDetectionResults.All(v => v.Count == 0))
            {
                for (var i = 0 ; i < actualBatchSize ; i++)
                    personPoseResults.Add(PersonPoseHelper.GetEmptyPersonPoseResult(batch.MediaTimes[i]));
                return personPoseResults;
            }

            // Take drops detections for any frames past actualBatchSize. Unlike DetectBatch, this
            // path applies no consistency filter.
            var persons = personDetectionResults
                .Take(actualBatchSize)
                .Select(v => batch.DetectConfig.BboxSelectionStrategy
                    .SelectBoundingBoxes(v, batch.ImageSize)
                    .FirstOrDefault())
                .ToArray();

            var personBoxes = persons.Select(person => person is not null
                ? (RectangleF)person
                : RectangleF.Empty).ToArray();

            // Pad the bbox array to the batch image count with the last box;
            // only the first actualBatchSize pose results are used.
            if (personBoxes.Length < batch.Images.Length)
            {
                // With 8 queued images and actualBatchSize 5, boxes 0–4 are copied and slots 5–7
                // repeat box 4.
                var padded = new RectangleF[batch.Images.Length];
                Array.Copy(personBoxes, padded, personBoxes.Length);
                // With no boxes at all, the padding uses empty rectangles.
                var fillBox = personBoxes.Length > 0 ? personBoxes[^1] : RectangleF.Empty;
                for (var i = personBoxes.Length ; i < batch.Images.Length ; i++)
                    padded[i] = fillBox;
                personBoxes = padded;
            }

            // Pose preprocessing and readback happen back to back here, so pose work is not spread
            // over separate calls.
            _poseDetector.BeginPreprocessBatch(batch.Images.Share(), batch.Transforms, personBoxes);
            var poseResults = _poseDetector.EndPreprocessAndDetectBatch(actualBatchSize);

            // Results are built only up to actualBatchSize, which ignores poses computed for
            // padded slots.
            for (var i = 0 ; i < actualBatchSize ; i++)
            {
                var pose = poseResults[i];
                var person = persons[i];

                List<Dictionary<Halpe26Keypoint, Position>> keypointDictionaries = PersonPoseHelper.ToKeypointDictionary([pose], batch.MediaTimes[i]);
                personPoseResults.Add(new PersonPoseResult(
                    [person],
                    [pose],
                    keypointDictionaries,
                    IsFullDetection: true));
            }

            return personPoseResults;
        }
        finally
        {
            // The batch's image references are released even when detection throws. The batch has
            // already left the queue either way.
            batch.Images.Dispose();
        }
    }

    /// <summary>
    /// Queued batch images are disposed first, then the person detector, then the pose detector.
    /// </summary>
    public void Dispose() => Releases.DisposeEach(PendingImagesThenDetectors());

    /// <summary>
    /// Each batch is dequeued only as the enumeration reaches it, so the queue is empty once all
    /// items have been yielded.
    /// </summary>
    private IEnumerable<IDisposable> PendingImagesThenDetectors()
    {
        while (_pendingBatchQueue.Count > 0)
            yield return _pendingBatchQueue.Dequeue().Images;
        yield return _personDetector;
        yield return _poseDetector;
    }

    /// <summary>One in-flight batch awaiting <see cref="EndDetectBatch"/>.</summary>
    private sealed record PendingBatch(
        RefArray<NativeImage> Images,
        ImageProcessingTransforms[] Transforms,
        TimeSpan[] MediaTimes,
        Size ImageSize,
        PersonPoseDetectConfig DetectConfig);

    /// <summary>
    /// A tracked person with its pose. IsFullDetection is true when the box came from the person
    /// detector and false when it was moved from the previous pose.
    /// </summary>
    public record struct PersonAndPose(
        MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult Person,
        PoseDetectionResult Pose,
        bool IsFullDetection);
}
