using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.PersonPose;

/// <summary>
/// Finds people and their body keypoints in video frames, singly, in batches, or pipelined across
/// batches.
/// </summary>
public interface IPersonPoseDetectorService : IDisposable
{
    /// <summary>
    /// Takes a Ref so the frame stays alive while detection reads it.
    /// </summary>
    PersonPoseResult Detect(Ref<IVideoFrame> frame, PersonPoseDetectConfig detectConfig);

    /// <summary>
    /// Must complete before any detection call.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Returns one result per frame, in input order.
    /// </summary>
    List<PersonPoseResult> DetectBatch(
        RefArray<IVideoFrame> frames,
        PersonPoseDetectConfig detectConfig);

    // ── Metadata ───────────────────────────────────────────────────────────────

    PersonDetectModelDefinition PersonModelDefinition { get; }

    PoseDetectModelDefinition PoseModelDefinition { get; }

    // ── Pipelining support ─────────────────────────────────────────────────────

    /// <summary>
    /// <see langword="true"/> when the begin/end pipelined detection path can be used.
    /// </summary>
    bool IsPipeliningSupported { get; }

    /// <summary>
    /// Dispatches the preprocessing (person then pose) and per-frame GPU selection
    /// work for the supplied batch. On return the caller may immediately call
    /// <see cref="BeginDetectBatch"/> with the next batch.
    /// Must be followed by exactly one call to <see cref="EndDetectBatch"/>.
    /// </summary>
    void BeginDetectBatch(
        RefArray<IVideoFrame> frames,
        PersonPoseDetectConfig detectConfig);

    /// <summary>
    /// Completes a pipelined round started by <see cref="BeginDetectBatch"/> and
    /// returns one result per frame in input order.
    /// <paramref name="actualBatchSize"/> must equal the count passed to
    /// <see cref="BeginDetectBatch"/>.
    /// </summary>
    List<PersonPoseResult> EndDetectBatch(int actualBatchSize);

}

/// <summary>
/// Chooses which person detections to keep, given the frame size.
/// </summary>
public interface IPersonSelectionStrategy
{
    IReadOnlyList<PersonDetectionResult> SelectBoundingBoxes(
        IReadOnlyList<PersonDetectionResult> detections,
        Size frameSize);
}
