using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using DynamicData;
using DynamicData.List;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Export;
using TelnoRen.Model.Interfaces.Station;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Station;

public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    #region Station Mutations

    /// <summary>
    /// Finds the first free layout position for a device on a station.
    /// A position is "taken" if it is the device's current assignment, or if any
    /// OTHER slot on the station already holds it. Returns null when the device's
    /// sensor-plate version has no positions of that kind or all of them are taken.
    /// </summary>
    private static Guid? FindFreeLayoutPosition(IStation station, ISensorPlateVersion? version, string deviceIdentifier, bool isPressurePad)
    {
        if (version is null) return null;
        var positionIds = isPressurePad
            ? SensorPlateVersionExtensions.GetPressurePadLayoutPositionIds(version)
            : SensorPlateVersionExtensions.GetForcePlateLayoutPositionIds(version);
        if (positionIds.Count == 0) return null;

        var currentSlots = isPressurePad ? station.PressurePadSlots : station.ForcePlateSlots;
        var current = currentSlots.FirstOrDefault(s => s.DeviceIdentifier == deviceIdentifier && s.LayoutPositionId.HasValue);
        // Keep the device where it already sits if that position still exists in this version, so
        // reassigning a device never moves it to another position.
        if (current?.LayoutPositionId is { } currentId && positionIds.Contains(currentId)) return currentId;

        // The device's own slots are left out, so a stale entry of its own cannot block a position
        // it could take.
        var taken = currentSlots.Where(s => s.DeviceIdentifier != deviceIdentifier && s.LayoutPositionId.HasValue).Select(s => s.LayoutPositionId!.Value).ToHashSet();
        // Positions are tried in the order the version lists them, so the first unclaimed one
        // wins. For example, with positions A, B, C and A held by another device, B is returned.
        foreach (var id in positionIds) if (!taken.Contains(id)) return id;
        return null;
    }

    /// <summary>
    /// Canonical cross-station device move implementation.
    /// Assigns a device (force plate or pressure pad) to a station.
    /// If the device is already assigned to another station, conflictPolicy
    /// determines behavior: Reject returns a Conflict error, the others remove it.
    /// After successful assignment, persists stations projection.
    /// </summary>
    private AssignmentResult AssignDeviceToStationCore(Guid stationId, string deviceIdentifier, Guid? layoutPositionId, bool isPressurePad, AssignmentConflictPolicy conflictPolicy)
    {
        // A null identifier throws here, before any station is looked up or changed.
        ArgumentNullException.ThrowIfNull(deviceIdentifier);

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            Log.Model.Warn($"Station {stationId} not found, ignoring AssignDeviceToStation");
            return new AssignmentResult.StationNotFound(stationId);
        }

        AssignmentResult result;
        if (isPressurePad)
        {
            var conflict = _stations.Items
                .FirstOrDefault(s => s.Id != stationId && s.PressurePadIdentifiers.Contains(deviceIdentifier));

            if (conflict is not null)
            {
                if (conflictPolicy == AssignmentConflictPolicy.Reject)
                {
                    // Reject returns before anything is changed, saved or announced, so a refused
                    // assignment leaves every station as it was.
                    return new AssignmentResult.Conflict(conflict.Id, conflict.Name);
                }

                // TransferSilently: remove from previous station
                conflict.UnassignPressurePad(deviceIdentifier);
                Log.Model.Info($"Cross-station move: removed pressure pad '{deviceIdentifier}' from station '{conflict.Name}'");
                // The device is taken off the other station before it is added here, so it is
                // never on two stations at once.
                result = new AssignmentResult.MovedFromStation(conflict.Id, conflict.Name, stationId);
            }
            else
            {
                result = new AssignmentResult.Assigned(stationId, deviceIdentifier);
            }

            // The position path never evicts, so a station may end up holding more pressure pads
            // than its version's count.
            if (layoutPositionId.HasValue)
            {
                // Navigator already resolved which position this device claimed; just record it.
                station.AssignPressurePadToSlot(new(deviceIdentifier, layoutPositionId.Value, "", PlateSlotSource.CacheHit, _timeProvider.GetUtcNow().UtcDateTime));
            }
            else
            {
                // No position - apply fallback eviction and free-slot heuristic.
                var ppVersion = SensorPlateVersions.TryGetFromVersionNumber(station.SensorPlateVersion);
                // An unknown version counts as room for one pad, so any pad already on the station
                // is replaced. A version with zero pads skips eviction entirely.
                var ppCapacity = ppVersion?.NumPressurePads ?? 1;

                // Evict existing pressure pads (fallback path only - do NOT evict in the position path).
                while (station.PressurePadIdentifiers.Count >= ppCapacity && ppCapacity > 0
                    && !station.PressurePadIdentifiers.Contains(deviceIdentifier))
                {
                    // The oldest entry goes first. The loop runs until one place is free: with
                    // capacity 2 and two pads, one is evicted; with capacity 2 and three pads, two
                    // are evicted.
                    var evicted = station.PressurePadIdentifiers[0];
                    station.UnassignPressurePad(evicted);
                    Log.Model.Info($"Auto-replaced pressure pad '{evicted}' on station '{station.Name}' (capacity={ppCapacity})");
                    // This overwrites a MovedFromStation result, and only the last evicted
                    // identifier is reported.
                    result = new AssignmentResult.ReplacedExisting(evicted, stationId);
                }

                // This runs after eviction so the evicted pads' positions count as free.
                var freePpPos = FindFreeLayoutPosition(station, ppVersion, deviceIdentifier, isPressurePad: true);
                if (freePpPos is { } ppPos)
                {
                    station.AssignPressurePadToSlot(new(deviceIdentifier, ppPos, "", PlateSlotSource.CacheHit, _timeProvider.GetUtcNow().UtcDateTime));
                }
                else
                {
                    // A device must only get a positionless slot when its version genuinely has
                    // no free pressure pad position. Warn when there could have been one, so the
                    // next device that reaches the layout can be traced back here.
                    Log.Model.Warn(
                        $"No free pressure pad layout position for '{deviceIdentifier}' on station " +
                        $"'{station.Name}' (version={station.SensorPlateVersion}); storing it without one, " +
                        "so it cannot be resolved to a layout position");
                    // This stores the pad without a position.
                    station.AssignPressurePad(deviceIdentifier);
                }
            }
        }
        else
        {
            var conflict = _stations.Items
                .FirstOrDefault(s => s.Id != stationId && s.ForcePlateIdentifiers.Contains(deviceIdentifier));

            if (conflict is not null)
            {
                if (conflictPolicy == AssignmentConflictPolicy.Reject)
                {
                    return new AssignmentResult.Conflict(conflict.Id, conflict.Name);
                }

                // TransferSilently: remove from previous station
                conflict.UnassignForcePlate(deviceIdentifier);
                Log.Model.Info($"Cross-station move: removed device '{deviceIdentifier}' from station '{conflict.Name}'");
                result = new AssignmentResult.MovedFromStation(conflict.Id, conflict.Name, stationId);
            }
            else
            {
                result = new AssignmentResult.Assigned(stationId, deviceIdentifier);
            }

            // The position path never evicts, so a station may end up holding more force plates
            // than its version's count.
            if (layoutPositionId.HasValue)
            {
                // Navigator already resolved which position this device claimed; just record it.
                station.AssignForcePlateToSlot(new(deviceIdentifier, layoutPositionId.Value, "", PlateSlotSource.CacheHit, _timeProvider.GetUtcNow().UtcDateTime));
            }
            else
            {
                // No position - apply fallback eviction and free-slot heuristic.
                var version = SensorPlateVersions.TryGetFromVersionNumber(station.SensorPlateVersion);
                // An unknown version counts as room for one plate, so any plate already on the
                // station is replaced. A version with zero plates skips eviction entirely.
                var capacity = version?.NumForcePlates ?? 1;

                // Evict existing devices (fallback path only - do NOT evict in the position path).
                while (station.ForcePlateIdentifiers.Count >= capacity && capacity > 0
                    && !station.ForcePlateIdentifiers.Contains(deviceIdentifier))
                {
                    // The oldest entry goes first. The loop runs until one place is free: with
                    // capacity 4 and four plates, one is evicted.
                    var evicted = station.ForcePlateIdentifiers[0];
                    station.UnassignForcePlate(evicted);
                    Log.Model.Info($"Auto-replaced device '{evicted}' on station '{station.Name}' (capacity={capacity})");
                    // This overwrites a MovedFromStation result, and only the last evicted
                    // identifier is reported.
                    result = new AssignmentResult.ReplacedExisting(evicted, stationId);
                }

                // This runs after eviction so the evicted plates' positions count as free.
                var freeFpPos = FindFreeLayoutPosition(station, version, deviceIdentifier, isPressurePad: false);
                if (freeFpPos is { } fpPos)
                {
                    station.AssignForcePlateToSlot(new(deviceIdentifier, fpPos, "", PlateSlotSource.CacheHit, _timeProvider.GetUtcNow().UtcDateTime));
                }
                else
                {
                    // A device must only get a positionless slot when its version genuinely has
                    // no free force plate position. Warn when there could have been one, so the
                    // next device that reaches the layout can be traced back here.
                    Log.Model.Warn(
                        $"No free force plate layout position for '{deviceIdentifier}' on station " +
                        $"'{station.Name}' (version={station.SensorPlateVersion}); storing it without one, " +
                        "so it will not reach the device layout when the layout is stamped");
                    station.AssignForcePlate(deviceIdentifier);
                }
            }
        }

        // Stations are saved before listeners are told, so anything they read back already
        // includes this change. A move from another station is saved in the same call.
        SaveStations();
        _plateAssignmentsChanged.OnNext(Unit.Default);
        _manualAssignmentsChanged.OnNext(Unit.Default);
        Log.Model.Info($"Assigned device '{deviceIdentifier}' to station '{station.Name}'");
        return result;
    }

    /// <summary>
    /// Removes a device (force plate or pressure pad) from a station.
    /// After removal, persists stations projection.
    /// </summary>
    public void UnassignDeviceFromStation(Guid stationId, string deviceIdentifier)
    {
        ArgumentNullException.ThrowIfNull(deviceIdentifier);

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            Log.Model.Warn($"Station {stationId} not found, ignoring UnassignDeviceFromStation");
            return;
        }

        // The caller does not say which device type this is, so both lists are cleared of the
        // identifier.
        station.UnassignForcePlate(deviceIdentifier);
        station.UnassignPressurePad(deviceIdentifier);

        SaveStations();
        _plateAssignmentsChanged.OnNext(Unit.Default);
        _manualAssignmentsChanged.OnNext(Unit.Default);
        Log.Model.Info($"Unassigned device '{deviceIdentifier}' from station '{station.Name}'");
    }

    public void ClearStationDeviceAssignments(Guid stationId)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        // An unknown station is ignored without a log entry, unlike the other mutations.
        if (station == null) return;
        station.ClearForcePlates();
        station.ClearPressurePads();
        SaveStations();
        _plateAssignmentsChanged.OnNext(Unit.Default);
        _manualAssignmentsChanged.OnNext(Unit.Default);
        Log.Model.Info($"Cleared all device assignments from station '{station.Name}'");
    }

    /// <summary>
    /// Full-replace update of a station's FP+PP slot assignments. Used by the
    /// per-type Navigator flows which already have complete slot plans.
    /// </summary>
    public void ReplaceStationSlots(
        Guid stationId,
        IReadOnlyList<PlateSlotAssignment> fpSlots,
        IReadOnlyList<PlateSlotAssignment> ppSlots)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station == null)
        {
            Log.Model.Warn($"Station {stationId} not found, ignoring ReplaceStationSlots");
            return;
        }

        // The station's slots are replaced in full: slots left out of the two lists are dropped.
        station.ReplaceSlots(fpSlots, ppSlots);
        SaveStations();
        // Only plate assignment listeners are told here; manual assignment listeners are not.
        _plateAssignmentsChanged.OnNext(Unit.Default);
        Log.Model.Info($"Replaced slots for station '{station.Name}': {fpSlots.Count} FP, {ppSlots.Count} PP");
    }

    #endregion Station Mutations

    #region Computed State Pipeline

    /// <summary>
    /// Pure computation: snapshots + connected IDs + participation -> ImmutableArray&lt;StationState&gt;.
    /// No IO calls allowed. File existence and external state cached in IStation model.
    /// </summary>
    private static ImmutableArray<StationState> ComputeStationStates(
        ImmutableArray<StationSnapshot> snapshots,
        ImmutableHashSet<string> connectedFpIds,
        ImmutableHashSet<string> connectedPpIds,
        SensorPlateParticipation participation,
        Unit calibTrigger,
        PlateDistributionResult? distribution,
        IStation? activeStation)
    {
        // Position states look devices up in one set, so force plate and pressure pad identifiers
        // are not told apart there.
        var connectedIds = connectedFpIds.Union(connectedPpIds);
        var builder = ImmutableArray.CreateBuilder<StationState>(snapshots.Length);

        foreach (var snapshot in snapshots)
        {
            // Positions are built first because the health summary is derived from them.
            var positions = BuildPositionStatesFromSnapshot(snapshot, connectedIds);
            var health = BuildHealthSummaryFromSnapshot(snapshot, positions, participation);

            // Look up amplifier conflict for this station
            var conflict = distribution is not null
                ? distribution.AmplifierConflicts.Values.FirstOrDefault(c => c.StationId == snapshot.StationId)
                : null;

            // IsActive is a display hint for the UI: the currently selected station
            // gets the hot (red) halo, others get the warm (yellow) halo.
            var isActive = activeStation != null && snapshot.StationId == activeStation.Id;

            // Calibration fields are placeholders here; EnrichWithLiveData replaces them with
            // values read from the station.
            builder.Add(new StationState
            {
                StationId = snapshot.StationId,
                Name = snapshot.Name,
                Positions = positions,
                Health = health,
                CalibrationStaleness = CalibrationStaleness.Fresh,
                LastCalibrationUtc = null,
                Participation = participation,
                AssignmentConfidence = ComputeOverallConfidence(snapshot),
                HasMissingCalibrationFiles = false,
                HasDeviceTypeMismatch = false,
                HasAmplifierConflictWithSelfDescribing = conflict is not null,
                AmplifierConflictVersionName = conflict?.VersionName,
                IsActive = isActive,
                // Carry snapshot fields into the effective state
                SensorPlateVersion = snapshot.SensorPlateVersion,
                DeviceLayoutId = snapshot.DeviceLayoutId,
                DetectedUnassignedDeviceCount = distribution?.UnassignedDeviceIds.Length ?? 0
            });
        }

        // MoveToImmutable needs the count to equal the capacity, so exactly one state must be
        // added per snapshot.
        return builder.MoveToImmutable();
    }

    /// <summary>
    /// Enriches computed states with live data from IStation models.
    /// Reads file existence, staleness, and mismatch state from the station model.
    /// </summary>
    private ImmutableArray<StationState> EnrichWithLiveData(ImmutableArray<StationState> states)
    {
        var builder = ImmutableArray.CreateBuilder<StationState>(states.Length);

        foreach (var state in states)
        {
            // A state whose station is gone still gets exactly one entry, keeping the count equal
            // to the capacity for MoveToImmutable.
            var station = _stations.Items.FirstOrDefault(s => s.Id == state.StationId);
            if (station is null)
            {
                // Station removed since last snapshot -- skip enrichment
                builder.Add(state);
                continue;
            }

            var (staleness, lastCalUtc) = EvaluateCalibrationStaleness(station);

            // When a station that does not require participation is missing
            // calibration data, escalate readiness to NeedsAttention so the home
            // screen prompts the operator to run calibration.
            var readiness = state.Health.Readiness;
            // Only a Ready station is downgraded. MUST stations keep their readiness because their
            // health already covers participation.
            if (readiness == StationReadiness.Ready
                && state.Participation != Interfaces.Station.SensorPlateParticipation.MUST
                && staleness == CalibrationStaleness.Uncalibrated)
            {
                readiness = StationReadiness.NeedsAttention;
            }

            // The existing health record is reused when readiness did not change, so it is not
            // copied for nothing.
            var updatedHealth = readiness == state.Health.Readiness
                ? state.Health
                : state.Health with { Readiness = readiness };

            // These values are read from the station at this moment, so each emission shows the
            // latest calibration files and device types.
            builder.Add(state with
            {
                Health = updatedHealth,
                CalibrationStaleness = staleness,
                LastCalibrationUtc = lastCalUtc,
                HasMissingCalibrationFiles = HasMissingCalibrationFiles(station),
                HasDeviceTypeMismatch = HasDeviceTypeMismatch(station),
                UncalibratedDeviceIds = GetUncalibratedDeviceIds(station)
            });
        }

        return builder.MoveToImmutable();
    }

    #endregion Computed State Pipeline

    #region Observable

    /// <summary>
    /// Notifies subscribers that the effective state has changed.
    /// </summary>
    private void NotifyStateChanged() => _stateInvalidated.OnNext(Unit.Default);

    #endregion Observable
}
