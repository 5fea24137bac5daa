/*
 * A disposable source of plate distribution results whose distribution can be suppressed and
 * resumed.
 */
namespace TelnoRen.Model.Interfaces.Station;

public interface IPlateDistributionCoordinator : IDisposable
{
    IObservable<PlateDistributionResult> DistributionState { get; }
    void SuppressDistribution();
    void ResumeDistribution();
}
