/*
 * Gives a non-blocking observable of the assignment readiness for a given station id.
 */
using System.Collections.Immutable;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Messages;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationAssignmentReadinessModel
{
    INonBlockingObservable<StationAssignmentReadiness> ForStation(Guid stationId);
}
