/*
 * Runs auto-assignment of force plates and pressure pads to a station, rates how confident an
 * assignment is, and reports whether a station can be configured. TryAutoAssign leaves out devices
 * that other stations already claim and hands one station to the distribution service. On Identity
 * or SensorCount confidence it replaces the station's slots, saves, and signals
 * _plateAssignmentsChanged. GetConfigurability listens to that signal and to the active assignment
 * workflow, so each stream built from it recomputes whenever either one changes.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using Splat;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Settings;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Model that manages stations - named groups of force plate devices for multi-plate tests.
/// Stations are persisted to settings storage.
/// </summary>
public sealed partial class StationModel
    : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    /// <summary>
    /// Computes overall auto-assign confidence from the actual station's force plate slots.
    /// </summary>
    private static AutoAssignConfidence ComputeOverallConfidence(IStation station)
    {
        var forceSlots = station.ForcePlateSlots;
        var ppSlots = station.PressurePadSlots;

        // A station with no slots of either kind rates None before any slot is looked at.
        if (forceSlots.Count == 0 && ppSlots.Count == 0)
            return AutoAssignConfidence.None;

        var allSlots = forceSlots.Concat(ppSlots).ToList();

        // SensorCount outranks Identity: if slots are Identity and SensorCount, the result is
        // SensorCount even though most slots matched by identity.
        if (allSlots.Any(s => s.DeviceIdentifier is not null && s.Confidence == AutoAssignConfidence.SensorCount))
            return AutoAssignConfidence.SensorCount;

        // Only slots holding a device count here. If slots exist but none has a device identifier,
        // the filtered sequence is empty and All returns true, so the result is Identity.
        if (allSlots
            .Where(s => s.DeviceIdentifier is not null)
            .All(s => s.Confidence == AutoAssignConfidence.Identity))
            return AutoAssignConfidence.Identity;

        // Reached when some assigned slot has a confidence that is neither SensorCount nor
        // Identity.
        return AutoAssignConfidence.None;
    }

    /// <summary>
    /// Computes overall auto-assign confidence from a snapshot's force plate slots.
    /// </summary>
    private static AutoAssignConfidence ComputeOverallConfidence(StationSnapshot snapshot)
    {
        if (snapshot.ForcePlateSlots.IsEmpty && snapshot.PressurePadSlots.IsEmpty)
            return AutoAssignConfidence.None;

        // AddRange on an ImmutableArray returns a new array, so the snapshot's own slot arrays
        // stay unchanged.
        var allSlots = snapshot.ForcePlateSlots.AddRange(snapshot.PressurePadSlots);
        if (allSlots.Any(s => s.DeviceIdentifier is not null && s.Confidence == AutoAssignConfidence.SensorCount))
            return AutoAssignConfidence.SensorCount;

        if (allSlots
            .Where(s => s.DeviceIdentifier is not null)
            .All(s => s.Confidence == AutoAssignConfidence.Identity))
            return AutoAssignConfidence.Identity;

        return AutoAssignConfidence.None;
    }

    public IObservable<ImmutableArray<StationState>> StationStates => _stationStates;

    /// <summary>
    /// Both StartWith calls give CombineLatest an initial value, so it emits at once with a null
    /// workflow. Replay(1).RefCount shares one subscription among subscribers and hands the latest
    /// value to late subscribers.
    /// </summary>
    public INonBlockingObservable<StationConfigurability> GetConfigurability(Guid stationId)
        => _plateAssignmentsChanged
            .StartWith(Unit.Default)
            .CombineLatest(
                _assignmentServiceLazy.Value.ActiveWorkflow.StartWith((StationAssignmentWorkflow?)null),
                (_, workflow) => ComputeConfigurability(stationId, workflow))
            .Replay(1)
            .RefCount()
            .CastToNonBlocking();

    private StationConfigurability ComputeConfigurability(Guid stationId, StationAssignmentWorkflow? workflow)
    {
        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        // Only force plate slots count, so a station with just pressure pad slots, or an unknown
        // id, reports no plates.
        var hasPlates = station is not null && station.ForcePlateSlots.Count > 0;

        var activeWorkflowForStation = workflow is not null && workflow.StationId == stationId;
        // The station is busy only when the workflow targets this station: WaitingForInput maps to
        // WaitingForUser and any other workflow state maps to AutoAssignInProgress.
        var busyReason = !activeWorkflowForStation
            ? StationConfigurabilityBusyReason.None
            : workflow!.State == StationAssignmentWorkflowState.WaitingForInput
                ? StationConfigurabilityBusyReason.WaitingForUser
                : StationConfigurabilityBusyReason.AutoAssignInProgress;

        var isReady = busyReason == StationConfigurabilityBusyReason.None;

        // hasPlates fills both the second and the last constructor arguments.
        return new StationConfigurability(stationId, hasPlates, isReady, busyReason, hasPlates);
    }

    private IStation? FindStationByDeviceId(string deviceStringId)
    {
        // Returns the first station whose force plate or pressure pad identifier list contains the
        // id, or null if no station does.
        return _stations.Items.FirstOrDefault(s =>
            s.ForcePlateIdentifiers.Contains(deviceStringId) ||
            s.PressurePadIdentifiers.Contains(deviceStringId));
    }

    public PlateAutoAssignmentResult TryAutoAssign(
        Guid stationId,
        ISensorPlateVersion version,
        IReadOnlyCollection<IForcePlateDevice> connectedDevices)
    {
        ArgumentNullException.ThrowIfNull(version);
        ArgumentNullException.ThrowIfNull(connectedDevices);

        var station = _stations.Items.FirstOrDefault(s => s.Id == stationId);
        if (station is null)
        {
            Log.Model.Warn($"Station {stationId} not found for auto-assign");
            return new PlateAutoAssignmentResult
            {
                Confidence = AutoAssignConfidence.None
            };
        }

        // Build device sets scoped to this station — exclude devices belonging to OTHER stations.
        // This prevents singleton stations from stealing plates from multi-plate stations.
        var assignedToOtherStations = _stations.Items
            .Where(s => s.Id != stationId)
            .SelectMany(s => s.ForcePlateIdentifiers)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var assignedPpToOtherStations = _stations.Items
            .Where(s => s.Id != stationId)
            .SelectMany(s => s.PressurePadIdentifiers)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Build plate devices from connected hardware, excluding any claimed by OTHER stations
        var plateDevices = connectedDevices
            .Where(d => !assignedToOtherStations.Contains(d.Identifier.ToStringId()))
            .Select(d => new SensorPlateDeviceForcePlate(d.Identifier))
            .ToList();

        // Build pressure pad devices excluding PPs claimed by other stations
        var deviceFolder = _pressurePadDevicesModel.Devices;
        // Pressure pads come from the pressure pad devices model, not from the connectedDevices
        // argument.
        var ppDevices = deviceFolder.Items
            .Where(d => !assignedPpToOtherStations.Contains(d.Identifier.ToStringId()))
            .Select(d => new SensorPlateDevicePressurePad(d.Identifier))
            .ToList();

        // Run auto-assignment for this station only
        var stationId2 = station.Id;
        var stationName = station.Name;
        // A version that isn't IMultiForceSensorPlateVersion supplies no plate descriptors, so the
        // service gets an empty descriptor list.
        var input = new StationInput(
            stationId2,
            stationName,
            (version as IMultiForceSensorPlateVersion)?.ForcePlates ?? Array.Empty<ForcePlateDescriptor>(),
            station.ForcePlateSlots,
            station.PressurePadSlots);
        var distribution = _plateDistributionService.Distribute(
            new[] { input },
            plateDevices,
            ppDevices,
            version);

        // A missing entry or zero force plate slots falls through to the None result without
        // touching the station.
        if (distribution.StationAssignments.TryGetValue(station.Id, out var assignment)
            && assignment.Slots.Length > 0)
        {
            var confidence = assignment.Confidence;
            // Confidences other than Identity or SensorCount leave the station unchanged, but the
            // proposed slots are still returned below.
            if (confidence is AutoAssignConfidence.Identity or AutoAssignConfidence.SensorCount)
            {
                // Clear existing assignments before applying auto-assign
                station.ClearForcePlateSlots();
                foreach (var slot in assignment.Slots)
                {
                    station.AssignForcePlateToSlot(slot);
                }

                // Apply matched pressure pad slots
                station.ClearPressurePadSlots();
                foreach (var ppSlot in assignment.PressurePadSlots)
                {
                    station.AssignPressurePadToSlot(ppSlot);
                }

                // Saving before the notification means that configurability subscribers recompute
                // only after the new slots have been stored.
                SaveStations();
                _plateAssignmentsChanged.OnNext(Unit.Default);
                Log.Model.Info($"Auto-assigned {assignment.Slots.Length} plates to station '{station.Name}' ({confidence})");
            }

            // UnassignedDeviceIds reports the devices the distribution service left unplaced.
            return new PlateAutoAssignmentResult
            {
                Assignments = assignment.Slots.ToList(),
                Confidence = confidence,
                UnassignedDeviceIds = distribution.UnassignedDeviceIds.ToList()
            };
        }

        Log.Model.Debug($"Auto-assign returned None for station '{station.Name}'");

        return new PlateAutoAssignmentResult
        {
            Confidence = AutoAssignConfidence.None
        };
    }

    /// <summary>
    /// Notify that a plate version's calibration parameters have been modified.
    /// This triggers station state updates so the UI can reflect new slot counts.
    /// </summary>
    public void NotifyCalibrationChanged()
    {
        // Goes through the shared state-change path so that station states are re-emitted with the
        // new slot counts.
        NotifyStateChanged();
    }
}
