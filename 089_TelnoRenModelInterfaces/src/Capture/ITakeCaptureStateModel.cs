/*
 * Holds a take capture's state as an observable; OnNext pushes each new state.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeCaptureStateModel : IDisposable
{
    public INonBlockingObservable<TakeCaptureModelStateEnum> State { get; }

    void OnNext(TakeCaptureModelStateEnum value);
}
