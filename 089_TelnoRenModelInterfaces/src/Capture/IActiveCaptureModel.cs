using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Protocol;

namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Owns the capture jobs of the active station; dispose to release them.
/// </summary>
public interface IActiveCaptureModel : IDisposable
{
    void CancelCaptureInProgress();

    /// <summary>
    /// Completes with the resulting take and the action the user chose for it.
    /// </summary>
    Task<(Take resultTake, ActionToPerformWithTake actionTaken)> StartNewCaptureAsync(
      CaptureDataInterval captureDataInterval);

    /// <summary>
    /// Emits each new capture job as it becomes the latest one.
    /// </summary>
    IObservable<ITakeCaptureJob> LatestActiveCapture { get; }
    ICaptureModel CaptureModel { get; }

    /// <summary>
    /// Completes once all running capture jobs have finished.
    /// </summary>
    Task WaitForCapturesToFinishAsync();

    void RemoveJob(ITakeCaptureJob takeCaptureJob);

    Task CaptureFinishedAsync();

    /// <summary>
    /// When set, overrides the session's <see cref="Handedness"/> for all captures
    /// in this session. Ignored for Baseball/Softball (bat handled by activity).
    /// </summary>
    Handedness? HandednessOverride { get; set; }
}
