using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Read-only computed projection of "Is this station ready to act as a sensor-plate source?".
/// Combines station identity + active version pick (<see cref="IDeviceLayoutModel"/>) +
/// layout-geometry presence (same model) + connected-device count
/// (<see cref="IForcePlateDevicesModel"/>) + sensor-plate participation
/// (<see cref="IStationHardwareStore"/>) + the active assignment workflow
/// (<see cref="IStationAssignmentService"/>).
///
/// This is NOT where device scanning / streaming / calibration lives — that all stays
/// in the existing devices models. The readiness model is a UI-friendly companion
/// that derives "is this station assignable right now?" from the existing source
/// of truth each time any of its inputs change.
///
/// <see cref="AssignmentBlockers.SensorPlateSourceConflict"/> is added when the
/// store reports the sensor plate as in use, and
/// <see cref="AssignmentBlockers.CalibrationOverlap"/> when the station is the
/// station of a running assignment workflow.
/// </summary>
public sealed class StationAssignmentReadinessModel : IStationAssignmentReadinessModel
{
    private readonly IStationDirectory _stationDirectory;
    private readonly IDeviceLayoutModel _deviceLayoutModel;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IStationHardwareStore _stationHardwareStore;
    private readonly IStationAssignmentService _assignmentService;

    public StationAssignmentReadinessModel(
        IStationDirectory stationDirectory,
        IDeviceLayoutModel deviceLayoutModel,
        IForcePlateDevicesModel forcePlateDevicesModel,
        IStationHardwareStore stationHardwareStore,
        IStationAssignmentService assignmentService)
    {
        ArgumentNullException.ThrowIfNull(stationDirectory);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(stationHardwareStore);
        ArgumentNullException.ThrowIfNull(assignmentService);

        _stationDirectory = stationDirectory;
        _deviceLayoutModel = deviceLayoutModel;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _stationHardwareStore = stationHardwareStore;
        _assignmentService = assignmentService;
    }

    public INonBlockingObservable<StationAssignmentReadiness> ForStation(Guid stationId)
    {
        // Seed the collection streams with empty collections and the workflow
        // stream with "no workflow" so a first readiness value is produced as
        // soon as the participation stream emits.
        var stationsStream = _stationDirectory.Stations
            .Connect()
            .ToCollection()
            .StartWith(Array.Empty<IStation>());

        var devicesStream = _forcePlateDevicesModel.Devices
            .Connect()
            .ToCollection()
            .StartWith(Array.Empty<IForcePlateDevice>());

        var participationStream = _stationHardwareStore.SensorPlateParticipation;

        // The null seed stands for "no workflow", so the overlap blocker stays clear until a
        // workflow is reported.
        var workflowStream = _assignmentService.ActiveWorkflow
            .StartWith((StationAssignmentWorkflow?)null!);

        // CombineLatest emits nothing until every source has emitted once; the participation
        // stream has no seed, so the first readiness waits on it.
        var combined = Observable.CombineLatest(
            stationsStream,
            devicesStream,
            participationStream,
            workflowStream,
            (stations, devices, participation, workflow) => Compute(stationId, stations, devices, participation, workflow))
            .Replay(1);

        // RefCount shares one subscription across all observers of this station; Replay(1) hands
        // the latest readiness to late subscribers instead of waiting for the next input change.
        return combined.RefCount().CastToNonBlocking();
    }

    private StationAssignmentReadiness Compute(
        Guid stationId,
        IReadOnlyCollection<IStation> stations,
        IReadOnlyCollection<MelraLin.Collect.Core.ForcePlate.IForcePlateDevice> connectedDevices,
        SensorPlateParticipation participation,
        StationAssignmentWorkflow? activeWorkflow)
    {
        var station = FindStation(stations, stationId);

        // An unknown station returns only StationNotFound and skips every other check, because the
        // layout query needs a station instance. The empty seed makes the first value this result.
        if (station is null)
        {
            return new StationAssignmentReadiness(
                stationId,
                CanStart: false,
                ResolvedVersion: null,
                ResolvedLayout: null,
                ConnectedForcePlateCount: connectedDevices.Count,
                Blockers: AssignmentBlockers.StationNotFound);
        }

        // Blockers are flags and accumulate, so a station can report several reasons at once;
        // readiness is true only when none are set.
        var blockers = AssignmentBlockers.None;

        // Active version + layout merged into one synchronous query per change.
        var versionWithLayout = _deviceLayoutModel.GetVersionWithLayoutForStation(station);

        // A null query result sets both NoActiveVersion and NoLayoutGeometry.
        if (versionWithLayout?.Version is null)
        {
            blockers |= AssignmentBlockers.NoActiveVersion;
        }

        if (versionWithLayout?.DeviceLayout is null)
        {
            blockers |= AssignmentBlockers.NoLayoutGeometry;
        }

        // The count covers all connected force-plate devices, not only those at this station.
        if (connectedDevices.Count == 0)
        {
            blockers |= AssignmentBlockers.NoConnectedDevices;
        }

        // The store reports the sensor plate as in use: it cannot act as a
        // source for this station.
        if (participation == SensorPlateParticipation.IsInUse)
        {
            blockers |= AssignmentBlockers.SensorPlateSourceConflict;
        }

        // The station is itself the station of a running assignment workflow.
        if (activeWorkflow is not null
            && activeWorkflow.StationId == stationId
            && activeWorkflow.State.IsRunning())
        {
            blockers |= AssignmentBlockers.CalibrationOverlap;
        }

        var isReady = blockers == AssignmentBlockers.None;

        return new StationAssignmentReadiness(
            stationId,
            isReady,
            versionWithLayout?.Version,
            versionWithLayout?.DeviceLayout,
            connectedDevices.Count,
            blockers);
    }

    /// <summary>
    /// The match is on Id alone and returns the first hit, so if an id is duplicated the later
    /// entries are ignored. An empty collection gives null.
    /// </summary>
    private static IStation? FindStation(IReadOnlyCollection<IStation> stations, Guid stationId)
    {
        foreach (var s in stations)
        {
            if (s.Id == stationId)
            {
                return s;
            }
        }
        return null;
    }
}
