using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Common;
using TelnoRen.Model.Interfaces.State;

namespace MelraLin.Video.ML.MotionCapture;

public interface IMotionCaptureLiveService : IDisposable
{
    /// <summary>
    /// Emits the pose for each processed live frame.
    /// </summary>
    IObservable<PoseData> CurrentFramePose { get; }
    
    /// <summary>
    /// Observable that emits true when the model is loading/initializing after the video frame
    /// is first displayed. Emits false once the initial results are available.
    /// </summary>
    IObservable<bool> IsLoading { get; }
    
    /// <summary>
    /// Observable that emits when model initialization (session loading) fails.
    /// </summary>
    IObservable<Exception> InitializationError { get; }
    
    /// <summary>
    /// Whether a person has been detected in the current frame.
    /// </summary>
    IObservable<bool> IsPersonDetected { get; }
}
