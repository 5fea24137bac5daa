/*
 * Derived station views as plain observables: unassigned warnings, per-station setup statuses and
 * whether the active station is ready to capture.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationSelectors
{
    IObservable<UnassignedWarning> UnassignedWarning { get; }
    IObservable<ImmutableArray<StationSetupStatus>> StationSetupStatuses { get; }
    IObservable<bool> ActiveStationCaptureReady { get; }
}
