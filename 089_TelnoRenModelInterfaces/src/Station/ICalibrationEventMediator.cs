/*
 * Pairs a publish method with an observable, both carrying station ids for completed calibrations.
 */
namespace TelnoRen.Model.Interfaces.Station;

public interface ICalibrationEventMediator
{
    IObservable<Guid> CalibrationCompleted { get; }
    void PublishCalibrationCompleted(Guid stationId);
}
