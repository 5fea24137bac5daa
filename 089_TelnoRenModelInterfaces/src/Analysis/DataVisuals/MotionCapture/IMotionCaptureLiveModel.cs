/*
 * Live motion-capture contract that adds to IMotionCaptureModel's loading flags. It adds a
 * per-frame pose stream, the video source, a stream of initialization exceptions and a
 * person-detected flag.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureLiveModel : IMotionCaptureModel, IDisposable
{
    IObservable<PoseData> CurrentFramePose { get; }
    VideoSource VideoSource { get; }
    IObservable<Exception> InitializationError { get; }
    IObservable<bool> IsPersonDetected { get; }
}
