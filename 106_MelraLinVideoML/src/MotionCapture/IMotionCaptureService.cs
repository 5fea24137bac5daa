/*
 * Runs motion capture over a set of video frames asynchronously. It returns the captured data and
 * supports progress reporting, a detection config and cancellation. It also exposes a loading flag
 * stream and is disposable.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Core;
using MelraLin.Video.ML.PersonPose;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.MotionCapture;

public interface IMotionCaptureService: IDisposable
{
    Task<MotionCaptureData> CaptureMotionDataForFrames(RefArray<IVideoFrame> videoFrames, string videoSourceIdentifier, DateTimeOffset captureStart, TimeSpan duration, IProgress<double> progress, PersonPoseDetectConfig personPoseDetectConfig, CancellationToken ct);
    IObservable<bool> IsLoading { get; }
}
