using System.Reactive;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureModel
{
    /// <summary>
    /// Some operations can take long (such as model loading, error handling and more).
    /// Notifies observers when operation is busy.
    /// </summary>
    IObservable<bool> IsLoading { get; }

    /// <summary>
    /// Signals operations that run longer than the ones reported by IsLoading.
    /// </summary>
    IObservable<bool> IsLongLoading { get; }
}
