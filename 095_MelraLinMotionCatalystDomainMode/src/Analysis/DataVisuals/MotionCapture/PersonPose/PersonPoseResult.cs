using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System.Collections.Generic;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;

/// <summary>
/// Represents the result of a person-pose estimation pipeline over a single video frame.
/// </summary>
/// <param name="PersonDetectionResults">Person detections</param>
/// <param name="PoseDetectionResults">Pose detections</param>
/// <param name="JointDictionaries">Joint / keypoint point dictionaries</param>
/// <param name="IsFullDetection">Whether these results represent a full detection pass vs a track-only update.</param>
public sealed record PersonPoseResult(
    IReadOnlyList<PersonDetectionResult> PersonDetectionResults,
    IReadOnlyList<PoseDetectionResult> PoseDetectionResults,
    IReadOnlyList<Dictionary<Halpe26Keypoint, Position>> JointDictionaries,
    bool IsFullDetection = true);
