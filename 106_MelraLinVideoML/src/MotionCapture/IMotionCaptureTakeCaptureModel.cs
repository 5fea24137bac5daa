/*
 * Runs motion capture for a take asynchronously and returns a success flag, while exposing
 * observable loading and processing states.
 */
using MelraLin.Video.ML.PersonPose;
using TelnoRen.Model.Interfaces.Wrappers;

namespace MelraLin.Video.ML.MotionCapture;

public interface IMotionCaptureTakeCaptureModel
{
    Task<bool> ProcessMotionCapture(ITakeWithData takeToProcess, PersonPoseDetectConfig detectConfig, IProgress<double> progress, CancellationToken ctsToken);
  
    IObservable<bool> IsLoading { get; }
    IObservable<bool> IsProcessing { get; }
}
