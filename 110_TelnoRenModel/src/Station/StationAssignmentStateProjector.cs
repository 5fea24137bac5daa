using System.Collections.Immutable;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Pure, stateless projector: (current session state) → <see cref="ImmutableArray{T}"/> of
/// <see cref="StationAssignmentState"/>. No reactive plumbing, no UI binding.
///
/// <para>
/// The projected state carries the station's device identifiers, its layout binding
/// and its per-station slot assignments.
/// </para>
/// </summary>
public sealed class StationAssignmentStateProjector
{
    // ── Projection ────────────────────────────────────────────────────────────

    /// <summary>
    /// Project current session state to an immutable snapshot of per-station assignment states.
    /// </summary>
    /// <param name="stations">All stations in the session (slot order).</param>
    /// <param name="connectedFp">Currently connected force plates.</param>
    /// <param name="connectedPp">Currently connected pressure pads.</param>
    /// <param name="versionWithLayout">
    /// Resolved version + device layout, or <c>null</c> when no version is resolved.
    /// The version is carried on <see cref="StationAssignmentState.LayoutBinding"/>.
    /// </param>
    public ImmutableArray<StationAssignmentState> Project(
        IReadOnlyCollection<IStation> stations,
        IReadOnlyCollection<IForcePlateDevice> connectedFp,
        IReadOnlyCollection<IPressurePadDevice> connectedPp,
        ISensorPlateVersionWithDeviceLayout? versionWithLayout)
    {
        // A null versionWithLayout gives a null version, which counts as single-plate and yields
        // no expected position ids.
        var version = versionWithLayout?.Version;
        var isMultiPlate = version is IMultiForceSensorPlateVersion;
        var expectedPositionIds = GetExpectedFpPositionIds(version, isMultiPlate);

        // Capacity matches the station count, so the builder fills exactly one entry per station
        // in the input order.
        var builder = ImmutableArray.CreateBuilder<StationAssignmentState>(stations.Count);

        foreach (var station in stations)
        {
            // ── FP / PP identifier slices ────────────────────────────────────
            var fp = station.ForcePlateIdentifiers is { } f
                ? f.ToImmutableArray()
                : ImmutableArray<string>.Empty;

            // A station with no pressure pad identifiers gets an empty array rather than a default
            // one, so later AddRange and foreach calls on it stay valid.
            var pp = station.PressurePadIdentifiers is { } p
                ? p.ToImmutableArray()
                : ImmutableArray<string>.Empty;

            // ── Slot resolution ──────────────────────────────────────────────
            var fpResolution = ComputeFpResolution(station.ForcePlateSlots, isMultiPlate, expectedPositionIds);
            // Pressure pads carry no slot positions to resolve, so every station reports
            // NotApplicable whatever its slots hold.
            var ppResolution = ComputePpResolution(station.PressurePadSlots);

            // ── LayoutBinding ────────────────────────────────────────────────
            var layoutBinding = new StationLayoutBinding(
                StationId: station.Id,
                DeviceLayoutId: station.DeviceLayoutId == Guid.Empty ? (Guid?)null : station.DeviceLayoutId,
                Version: version);

            // ── Direct slot copy (device-identifier + layout-position pairings) ─
            var fpSlotAssignments = BuildSlotPairings(station.ForcePlateSlots);
            // Pairings are copied one to one in slot order with no check against the layout, so
            // duplicates and unknown positions pass through unchanged.
            var ppSlotAssignments = BuildSlotPairings(station.PressurePadSlots);

            builder.Add(new StationAssignmentState(
                StationId:           station.Id,
                AssignedFpDeviceIds: fp,
                AssignedPpDeviceIds: pp,
                FpResolution:        fpResolution,
                PpResolution:        ppResolution,
                LayoutBinding:       layoutBinding,
                FpSlotPairings:      fpSlotAssignments,
                PpSlotPairings:      ppSlotAssignments));
        }

        return builder.ToImmutable();
    }

    // ── Layout helpers ────────────────────────────────────────────────────────

    /// <summary>
    /// Returns the ordered array of <c>LayoutDeviceId</c>s for multi-plate versions,
    /// or an empty array for single-plate/no-version. Order matches
    /// <c>IMultiForceSensorPlateVersion.ForcePlates</c>.
    /// </summary>
    private static ImmutableArray<Guid> GetExpectedFpPositionIds(
        ISensorPlateVersion? version, bool isMultiPlate)
    {
        // isMultiPlate already implies a non-null version; the null test keeps the cast below from
        // seeing null if the two arguments ever disagree.
        if (version is null || !isMultiPlate)
            return ImmutableArray<Guid>.Empty;

        // Position order follows ForcePlates, so a two-plate version yields two ids in that plate
        // order.
        return ((IMultiForceSensorPlateVersion)version).ForcePlates
            .Select(fp => fp.LayoutDeviceId)
            .ToImmutableArray();
    }

    // ── Slot resolution ───────────────────────────────────────────────────────

    private static SlotPositionResolution ComputeFpResolution(
        IReadOnlyList<PlateSlotAssignment> fpSlots,
        bool isMultiPlate,
        ImmutableArray<Guid> expectedPositionIds) =>
        SensorPlatePersistenceAdapter.InterpretV1FpResolution(fpSlots, isMultiPlate, expectedPositionIds);

    private static SlotPositionResolution.NotApplicable ComputePpResolution(
        IReadOnlyList<PlateSlotAssignment> ppSlots) =>
        new();

    // ── Slot pairing extraction ──────────────────────────────────────────────

    private static ImmutableArray<SlotDevicePairing> BuildSlotPairings(
        IReadOnlyList<PlateSlotAssignment> slots)
    {
        // Returns the shared empty array instead of allocating a builder for stations with no
        // slots.
        if (slots.Count == 0)
            return ImmutableArray<SlotDevicePairing>.Empty;

        var builder = ImmutableArray.CreateBuilder<SlotDevicePairing>(slots.Count);
        foreach (var slot in slots)
        {
            builder.Add(new SlotDevicePairing(
                DeviceId: slot.DeviceIdentifier,
                LayoutPositionId: slot.LayoutPositionId));
        }
        return builder.ToImmutable();
    }

    // ── Membership ────────────────────────────────────────────────────────────

    /// <summary>
    /// Computes session-membership data: per-station device lists, unassigned pool,
    /// and unresolved duplicates. Duplicates (two stations claiming the same serial)
    /// are kept and reported rather than removed.
    /// </summary>
    /// <param name="stations">Current station projection (output of <see cref="Project"/>).</param>
    /// <param name="connectedFp">Currently connected force plate devices.</param>
    /// <param name="connectedPp">Currently connected pressure pad devices.</param>
    public StationMembership ComputeMembership(
        ImmutableArray<StationAssignmentState> stations,
        IReadOnlyCollection<IForcePlateDevice> connectedFp,
        IReadOnlyCollection<IPressurePadDevice> connectedPp)
    {
        // ── Per-station device map ─────────────────────────────────────────
        var byStation = ImmutableDictionary.CreateBuilder<Guid, ImmutableArray<string>>();
        foreach (var station in stations)
        {
            // Force plate ids come first, then pressure pad ids; an id listed twice on one station
            // stays twice here.
            var allIds = station.AssignedFpDeviceIds.AddRange(station.AssignedPpDeviceIds);
            // The indexer overwrites, so if two states share a StationId only the later one's
            // devices are kept.
            byStation[station.StationId] = allIds;
        }

        // ── Identify duplicates (same serial assigned to ≥2 stations) ────
        // Count occurrences across all stations.
        var deviceOccurrences = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var station in stations)
        {
            foreach (var id in station.AssignedFpDeviceIds)
            {
                // Keys compare case-insensitively, so "ab1" and "AB1" on two stations count as one
                // serial seen twice.
                deviceOccurrences[id] = deviceOccurrences.TryGetValue(id, out var c) ? c + 1 : 1;
            }
            foreach (var id in station.AssignedPpDeviceIds)
            {
                // Force plates and pressure pads share one counter, so the same serial on a plate
                // of one station and a pad of another counts as a duplicate.
                deviceOccurrences[id] = deviceOccurrences.TryGetValue(id, out var c) ? c + 1 : 1;
            }
        }

        // ── Unassigned pool ──────────────────────────────────────────────
        // Connected device whose serial is not claimed by any station.
        var unassigned = connectedFp
            .Select(d => d.Identifier.ToStringId())
            .Concat(connectedPp.Select(d => d.Identifier.ToStringId()))
            .Where(id => !deviceOccurrences.ContainsKey(id))
            .ToImmutableArray();

        // A serial listed twice on the same station also reaches a count of 2 and is reported as
        // unresolved.
        var unresolved = deviceOccurrences
            .Where(kv => kv.Value >= 2)
            .Select(kv => kv.Key)
            .ToImmutableArray();

        // Unassigned keeps the connected-device order and can repeat an id if the same device is
        // connected twice.
        return new StationMembership(byStation.ToImmutable(), unassigned, unresolved);
    }
}
