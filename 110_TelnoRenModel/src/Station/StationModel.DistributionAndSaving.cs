/*
 * Applies a plate distribution result to the stations. A station is rebuilt only when its
 * assignment is not Confident or it holds no devices. A rebuild keeps the existing slots at
 * positions the result leaves free and adds the result's slots. Devices that a rebuilt station now
 * claims are then removed from every other station. If anything changed, SaveStations writes each
 * station's V1 and V2 slot settings under a lock. The result is then published with a recomputed
 * unassigned-device list, followed by the change signal. Dispose detaches the TakeOpened handler
 * under the work-model lock and disposes the subscriptions and subjects.
 */
using System.Collections.Immutable;
using System.Reactive;

using DynamicData;

using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils;

using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;

using Splat;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Station;

namespace TelnoRen.Model.Station;

public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    public void ApplyDistribution(PlateDistributionResult result)
    {
        // Track which device IDs appear in this result so we can evict them from any existing owner.
        var deviceOwnersInResult = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        foreach (var (stationId, assignment) in result.StationAssignments)
        {
            foreach (var slot in assignment.Slots)
                deviceOwnersInResult[slot.DeviceIdentifier] = stationId;
            foreach (var slot in assignment.PressurePadSlots)
                deviceOwnersInResult[slot.DeviceIdentifier] = stationId;
        }

        var assignmentsMutated = false;
        var rebuiltStations = new HashSet<Guid>();

        foreach (var (stationId, assignment) in result.StationAssignments)
        {
            // Assignments for station ids not in the model are skipped. Their devices stay in
            // deviceOwnersInResult, but they never trigger eviction because they are not added to
            // rebuiltStations.
            var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
            if (station is null) continue;

            // A Confident assignment for a station that already holds force plates or pressure
            // pads leaves that station untouched. Any other confidence, or an empty station, leads
            // to a rebuild.
            var forceCoversAllResult =
                assignment.Confidence != AutoAssignConfidence.Confident ||
                (station.ForcePlateIdentifiers.Count == 0 && station.PressurePadIdentifiers.Count == 0);

            if (forceCoversAllResult)
            {
                // The station is marked rebuilt before the length checks, so its result devices
                // are evicted from other stations even if neither slot list below changes.
                rebuiltStations.Add(stationId);
                if (assignment.Slots.Length > 0)
                {
                    var coveredPositions = assignment.Slots
                        .Where(s => s.LayoutPositionId.HasValue)
                        .Select(s => s.LayoutPositionId!.Value)
                        .ToHashSet();

                    // Only existing slots with a layout position that the result does not cover
                    // survive. Example: existing slots at A and B, result slots at B and C; A is
                    // kept, then B and C come from the result. Existing force plate slots with no
                    // position are dropped.
                    var manualFp = station.ForcePlateSlots
                        .Where(s => s.LayoutPositionId.HasValue && !coveredPositions.Contains(s.LayoutPositionId.Value))
                        .ToList();

                    // Manual slots are re-added first and the result's slots after them.
                    station.ClearForcePlateSlots();
                    foreach (var slot in manualFp)
                        station.AssignForcePlateToSlot(slot);
                    foreach (var slot in assignment.Slots)
                        station.AssignForcePlateToSlot(slot);

                    assignmentsMutated = true;
                }

                if (assignment.PressurePadSlots.Length > 0)
                {
                    // IsForcePlateSlot is used here only as a test for a non-empty layout
                    // position. Pressure pad slots whose position is missing or Guid.Empty count
                    // as unpositioned.
                    var coveredPpPositions = assignment.PressurePadSlots
                        .Where(static s => IsForcePlateSlot(s))
                        .Select(s => s.LayoutPositionId!.Value)
                        .ToHashSet();

                    // Devices of incoming pressure pad slots that have no resolved layout position.
                    var unresolvedIncomingDevices = assignment.PressurePadSlots
                        .Where(static s => !IsForcePlateSlot(s))
                        .Select(static s => s.DeviceIdentifier)
                        .ToHashSet(StringComparer.OrdinalIgnoreCase);

                    // Preserve manual (ad-hoc) PP assignments that don't conflict with slot-based ones.
                    var manualPps = station.PressurePadSlots
                        .Where(s => !s.LayoutPositionId.HasValue || !coveredPpPositions.Contains(s.LayoutPositionId.Value))
                        .ToList();

                    var manualPpDevices = new HashSet<string>(
                        manualPps.Select(static s => s.DeviceIdentifier),
                        StringComparer.OrdinalIgnoreCase);

                    station.ClearPressurePadSlots();
                    foreach (var slot in manualPps)
                        station.AssignPressurePadToSlot(slot);
                    foreach (var slot in assignment.PressurePadSlots)
                    {
                        // Positioned incoming slots are always added. An unpositioned incoming
                        // slot is skipped when a kept manual slot already holds its device.
                        // Example: a manual unpositioned "P1" plus an incoming unpositioned "P1"
                        // gives one slot.
                        if (IsForcePlateSlot(slot) || !manualPpDevices.Contains(slot.DeviceIdentifier))
                            station.AssignPressurePadToSlot(slot);
                    }

                    assignmentsMutated = true;
                }
            }
        }

        // Devices placed on a rebuilt station are removed from every other station that still
        // lists them.
        foreach (var other in _stations.Items)
        {
            // The local function captures the current station. A device counts as owned elsewhere
            // only if the result puts it on a different station that was rebuilt in this call.
            bool OwnedElsewhere(string id) =>
                deviceOwnersInResult.TryGetValue(id, out var owner) && owner != other.Id && rebuiltStations.Contains(owner);

            if (other.ForcePlateSlots.Any(s => OwnedElsewhere(s.DeviceIdentifier)))
            {
                // The slot list is rebuilt from the survivors, because slots are changed only
                // through clear and assign.
                var keptFp = other.ForcePlateSlots.Where(s => !OwnedElsewhere(s.DeviceIdentifier)).ToList();
                other.ClearForcePlateSlots();
                foreach (var slot in keptFp)
                    other.AssignForcePlateToSlot(slot);
                assignmentsMutated = true;
            }

            if (other.PressurePadSlots.Any(s => OwnedElsewhere(s.DeviceIdentifier)))
            {
                var keptPp = other.PressurePadSlots.Where(s => !OwnedElsewhere(s.DeviceIdentifier)).ToList();
                other.ClearPressurePadSlots();
                foreach (var slot in keptPp)
                    other.AssignPressurePadToSlot(slot);
                assignmentsMutated = true;
            }
        }

        // Settings are written only when slots were rebuilt or devices were evicted from another
        // station.
        if (assignmentsMutated)
            SaveStations();

        // The Empty instance is detected by reference and published unchanged. Any other result
        // gets its unassigned list replaced with live state computed after the changes above.
        var resultWithLiveState = ReferenceEquals(result, PlateDistributionResult.Empty)
            ? result
            : result with { UnassignedDeviceIds = ComputeLiveUnassignedDeviceIds() };

        _distributionState.OnNext(resultWithLiveState);

        // Subscribers to the change signal see the saved settings and the new distribution state,
        // since both happen first.
        if (assignmentsMutated)
            _plateAssignmentsChanged.OnNext(Unit.Default);
    }

    private ImmutableArray<string> ComputeLiveUnassignedDeviceIds()
    {
        // Collects every station's force plate and pressure pad identifiers, compared
        // case-insensitively.
        var assignedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var s in _stations.Items)
        {
            foreach (var id in s.ForcePlateIdentifiers) assignedIds.Add(id);
            foreach (var id in s.PressurePadIdentifiers) assignedIds.Add(id);
        }

        // Returns the force plate device ids, then the pressure pad ids, that no station lists. No
        // de-duplication is applied.
        var idsInUse = _forcePlateDevicesModel.Devices.Items
            .Select(static d => d.Identifier.ToStringId())
            .Concat(_pressurePadDevicesModel.Devices.Items
                .Select(static d => d.Identifier.ToStringId()))
            .Where(id => !assignedIds.Contains(id))
            .ToImmutableArray();

        return idsInUse;
    }

    /// <summary>
    /// Saves the current stations from the model to the special file
    /// </summary>
    public void SaveStations()
    {
        // The lock keeps the Stations assignment, V2 conversion and file save together when calls
        // overlap.
        lock (_saveStationsLock)
        {
            var stationSettings = _stations.Items
                .Select(static s => s.ToSetting())
                .ToList();

            _stationSettings.Stations = stationSettings;
            // V2 data is derived from the same setting objects just assigned, so both formats
            // describe one snapshot.
            WriteV2SlotData(stationSettings);
            _stationSettings.Save();
        }
    }

    /// <summary>
    /// Populates V2 slot data on each <see cref="StationSetting"/> by converting the
    /// existing V1 slot data through <see cref="SensorPlatePersistenceAdapter"/>.
    /// </summary>
    private static void WriteV2SlotData(List<StationSetting> stationSettings)
    {
        foreach (var s in stationSettings)
        {
            var fpSlots = s.ForcePlateSlots.Select(static ps => ps.ToModelPlateSlot()).ToList();
            var ppSlots = s.PressurePadSlots.Select(static ps => ps.ToModelPlateSlot()).ToList();

            // Slot grouping is allowed only when there are two or more force plate slots.
            var fpAllowsSlotGrouping = fpSlots.Count > 1;

            var fpResolution = SensorPlatePersistenceAdapter.InterpretV1FpResolution(
                fpSlots,
                fpAllowsSlotGrouping,
                default);

            var ppResolution = SensorPlatePersistenceAdapter.InterpretV1PpResolution(ppSlots);

            // The final argument is false for force plates and true for pressure pads.
            s.ForcePlateSlotsV2 = SensorPlatePersistenceAdapter.BuildSlotsV2FromSlots(fpSlots, fpResolution, false)
                .ToList();

            s.PressurePadSlotsV2 = SensorPlatePersistenceAdapter.BuildSlotsV2FromSlots(ppSlots, ppResolution, true)
                .ToList();
        }
    }

    public void Dispose()
    {
        // Repeat calls return immediately once the flag is set.
        if (_isDisposed) return;

        try
        {
            lock (_workModelLock)
            {
                // The flag is set and the TakeOpened handler detached together under
                // _workModelLock.
                _isDisposed = true;

                if (_resolvedWorkModel is not null)
                    _resolvedWorkModel.TakeOpened -= OnTakeOpened;
            }

            _switchHardwareDropSub?.Dispose();
            _switchTransitionSub?.Dispose();
            _subscriptions.Dispose();
            _stations.Dispose();
            _activeStation.Dispose();
            _isMultiStationLicensed.Dispose();
            _isMultiStationUserEnabled.Dispose();
            _isMultiStationMode.Dispose();
            _hasHandednessMismatch.Dispose();
            _isOverrideActive.Dispose();
            _lastSwitchReason.Dispose();
            _plateAssignmentsChanged.Dispose();
            _manualAssignmentsChanged.Dispose();
            _isSwitchingStationObs.Dispose();
            _switchTargetName.Dispose();
            _switchTransitionError.Dispose();
            _allStationsUnhealthy.Dispose();
            _sensorPlateParticipation.Dispose();
            _plateConfigurationSource.Dispose();
            _distributionState.Dispose();
            _stateInvalidated.Dispose();
            _stationStatesSource.Dispose();
            _switchStatus.Dispose();
        }
        finally
        {
            // The finally block sets the flag even if a disposal throws. Disposals after the
            // throwing one are not run, and later calls return early.
            _isDisposed = true;
        }
    }

    internal static bool IsForcePlateSlot(PlateSlotAssignment slot)
    {
        // A Guid.Empty position is treated the same as no position.
        if (slot.LayoutPositionId.HasValue)
            return slot.LayoutPositionId.Value != Guid.Empty;

        return false;
    }
}
