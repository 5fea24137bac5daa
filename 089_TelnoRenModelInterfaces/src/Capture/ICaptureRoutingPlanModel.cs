/*
 * Publishes the current capture routing plan as a non-blocking observable; disposable.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ICaptureRoutingPlanModel : IDisposable
{
    INonBlockingObservable<CaptureRoutingPlan> Plan { get; }
}
