/*
 * Playback motion-capture contract in which each stream is requested per DataVisualViewIdentifier.
 * Each data visual view therefore gets its own take-change signal, skeleton, frame pose, per-joint
 * pose list and position data.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System.Reactive;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCapturePlaybackModel : IMotionCaptureModel
{
    IObservable<Unit> OnTakeChanged(DataVisualViewIdentifier identifier);
    IObservable<MotionCaptureData> CurrentSkeleton(DataVisualViewIdentifier identifier);
    IObservable<PoseData> CurrentFramePose(DataVisualViewIdentifier identifier);
    IObservable<IReadOnlyList<Position?>> GetPosesForCurrentTimeLine(DataVisualViewIdentifier identifier, Halpe26Keypoint joint);
    /// <summary>
    /// Position data is wrapped in DynamicData's Optional, so the stream can carry an absent value
    /// without using null.
    /// </summary>
    IObservable<Optional<PositionData>> GetPositionData(DataVisualViewIdentifier identifier);
}
