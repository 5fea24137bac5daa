/*
 * Exposes station assignment workflows as nullable observables, both overall and per station. It
 * also runs an asynchronous step-on assignment that returns a result, and dismisses the workflow
 * for a station.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationAssignmentService
{
    IObservable<StationAssignmentWorkflow?> ActiveWorkflow { get; }
    IObservable<StationAssignmentWorkflow?> WorkflowForStation(Guid stationId);
    Task<AssignmentWorkflowResult> AssignByStepOnAsync(Guid stationId, CancellationToken cancellationToken = default);
    void DismissWorkflow(Guid stationId);
}
