/*
 * Turns per-station assignment states plus the currently connected devices into a routing plan for
 * the active station, or into an empty plan carrying the first blocking reason found. Checks run
 * in a fixed order: participation disabled, no connected devices, a device claimed more than once,
 * no resolvable active station, and force-plate positions needing review. Only when all pass are
 * the active station's assigned, connected devices turned into routes. Force plates come before
 * pressure pads, with layout positions from BuildPositionLookup and channels from the caller's
 * map. No path here adds warnings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Capture;

public sealed class CaptureRoutingPlanProjector
{
    public CaptureRoutingPlan Project(
        ImmutableArray<StationAssignmentState> assignmentStates,
        Guid? activeStationId,
        bool isSingleStationMode,
        bool sensorPlateParticipationEnabled,
        IReadOnlyCollection<IForcePlateDevice> connectedFp,
        IReadOnlyCollection<IPressurePadDevice> connectedPp,
        Func<string, int?> deviceToChannelMap)
    {
        // Excluded participation is not a blocking condition: the plan is Ready but routes
        // nothing.
        if (!sensorPlateParticipationEnabled)
        {
            return new CaptureRoutingPlan(
                ImmutableArray<DeviceRoute>.Empty,
                CaptureBlockingReason.Ready,
                ImmutableArray<CaptureWarning>.Empty);
        }

        if (connectedFp.Count + connectedPp.Count == 0)
        {
            return new CaptureRoutingPlan(
                ImmutableArray<DeviceRoute>.Empty,
                CaptureBlockingReason.NoConnectedDevices,
                ImmutableArray<CaptureWarning>.Empty);
        }

        // Counts every claim across all stations case-insensitively, including both device lists
        // of one station. For example, "FP1" on station A and "fp1" on station B give a count of 2
        // and block capture.
        const int SharedDeviceClaimCountBlockingThreshold = 2;
        var multiStationGlobalDeviceClaimCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var stationState in assignmentStates)
        {
            foreach (var deviceId in stationState.AssignedFpDeviceIds)
            {
                multiStationGlobalDeviceClaimCounts[deviceId] =
                    multiStationGlobalDeviceClaimCounts.TryGetValue(deviceId, out var c) ? c + 1 : 1;
            }

            foreach (var deviceId in stationState.AssignedPpDeviceIds)
            {
                multiStationGlobalDeviceClaimCounts[deviceId] =
                    multiStationGlobalDeviceClaimCounts.TryGetValue(deviceId, out var c) ? c + 1 : 1;
            }
        }

        var multiStationGlobalDevicesClaimedByMultipleStations = new HashSet<string>(
            multiStationGlobalDeviceClaimCounts
                .Where(kv => kv.Value >= SharedDeviceClaimCountBlockingThreshold)
                .Select(kv => kv.Key),
            StringComparer.OrdinalIgnoreCase);

        // This runs before the active station is chosen, so a duplicate between two inactive
        // stations still blocks.
        if (multiStationGlobalDevicesClaimedByMultipleStations.Count > 0)
        {
            return new CaptureRoutingPlan(
                ImmutableArray<DeviceRoute>.Empty,
                CaptureBlockingReason.DuplicateStationAssignment,
                ImmutableArray<CaptureWarning>.Empty);
        }

        StationAssignmentState? activeStationState;
        if (isSingleStationMode)
        {
            // With no station id to match, only an unambiguous single state is used; zero or
            // several states fall through to NoActiveStation.
            activeStationState = assignmentStates.Length == 1 ? assignmentStates[0] : null;
        }
        else
        {
            if (activeStationId == null)
            {
                return new CaptureRoutingPlan(
                    ImmutableArray<DeviceRoute>.Empty,
                    CaptureBlockingReason.NoActiveStation,
                    ImmutableArray<CaptureWarning>.Empty);
            }

            // An id that matches no assignment state leaves this null and is reported the same way
            // as a missing id.
            activeStationState = assignmentStates.FirstOrDefault(s => s.StationId == activeStationId.Value);
        }

        if (activeStationState == null)
        {
            return new CaptureRoutingPlan(
                ImmutableArray<DeviceRoute>.Empty,
                CaptureBlockingReason.NoActiveStation,
                ImmutableArray<CaptureWarning>.Empty);
        }

        // Only the force-plate resolution is consulted here; a partial or unidentified slot
        // mapping blocks with RequiresReview.
        if (activeStationState.FpResolution is SlotPositionResolution.RequiresIdentification or
            SlotPositionResolution.Partial)
        {
            return new CaptureRoutingPlan(
                ImmutableArray<DeviceRoute>.Empty,
                CaptureBlockingReason.RequiresReview,
                ImmutableArray<CaptureWarning>.Empty);
        }

        // Drop assigned devices that aren't physically connected — a station's
        // saved assignment can outlive the hardware. Assigned devices without a
        // slot pairing still route, with no layout position.
        var connectedFpIds = new HashSet<string>(
            connectedFp.Select(d => d.Identifier.ToStringId()),
            StringComparer.OrdinalIgnoreCase);
        var connectedPpIds = new HashSet<string>(
            connectedPp.Select(d => d.Identifier.ToStringId()),
            StringComparer.OrdinalIgnoreCase);

        // Every assigned id is present in these lookups, mapped to null when the station has no
        // slot pairing for it.
        var fpPositionLookup = BuildPositionLookup(activeStationState.FpSlotPairings, activeStationState.AssignedFpDeviceIds);
        var ppPositionLookup = BuildPositionLookup(activeStationState.PpSlotPairings, activeStationState.AssignedPpDeviceIds);

        var routes = ImmutableArray.CreateBuilder<DeviceRoute>();

        foreach (var deviceId in activeStationState.AssignedFpDeviceIds)
        {
            if (!connectedFpIds.Contains(deviceId))
            {
                continue;
            }

            if (!fpPositionLookup.TryGetValue(deviceId, out var positionId))
            {
                positionId = null;
            }

            // The caller decides the channel; CaptureRoutingPlanModel passes a map that returns
            // null for every device.
            var channel = deviceToChannelMap(deviceId);
            routes.Add(new DeviceRoute(deviceId, activeStationState.StationId, channel, positionId, DeviceKind.ForcePlate));
        }

        foreach (var deviceId in activeStationState.AssignedPpDeviceIds)
        {
            if (!connectedPpIds.Contains(deviceId))
            {
                continue;
            }

            if (!ppPositionLookup.TryGetValue(deviceId, out var positionId))
            {
                positionId = null;
            }

            var channel = deviceToChannelMap(deviceId);
            routes.Add(new DeviceRoute(deviceId, activeStationState.StationId, channel, positionId, DeviceKind.PressurePad));
        }

        return new CaptureRoutingPlan(
            routes.ToImmutable(),
            CaptureBlockingReason.Ready,
            ImmutableArray<CaptureWarning>.Empty);
    }

    /// <summary>
    /// Pairings are written first, so a repeated device id keeps its last pairing. TryAdd then
    /// gives assigned devices without a pairing a null position, without overwriting a paired one.
    /// For example, pairings {A→P1} with assigned {A, B} yield A→P1 and B→null. Paired devices that
    /// aren't assigned stay in the lookup but are never queried by Project.
    /// </summary>
    private static Dictionary<string, Guid?> BuildPositionLookup(
        ImmutableArray<SlotDevicePairing> pairings,
        ImmutableArray<string> assignedDeviceIds)
    {
        var lookup = new Dictionary<string, Guid?>(StringComparer.OrdinalIgnoreCase);

        foreach (var pairing in pairings)
        {
            lookup[pairing.DeviceId] = pairing.LayoutPositionId;
        }

        foreach (var deviceId in assignedDeviceIds)
        {
            lookup.TryAdd(deviceId, null);
        }

        return lookup;
    }
}
