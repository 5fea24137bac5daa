/*
 * Immutable record of one station's FP and PP device assignments, slot resolutions, layout binding
 * and slot pairings, with two flags recomputed on each read.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>Per-station projection for UI and capture gating.</summary>
public sealed record StationAssignmentState(
    Guid StationId,
    ImmutableArray<string> AssignedFpDeviceIds,
    ImmutableArray<string> AssignedPpDeviceIds,
    SlotPositionResolution FpResolution,
    SlotPositionResolution PpResolution,
    StationLayoutBinding LayoutBinding,
    ImmutableArray<SlotDevicePairing> FpSlotPairings,
    ImmutableArray<SlotDevicePairing> PpSlotPairings)
{
    /// <summary>
    /// Both sides must be Resolved or NotApplicable; e.g. Fp Resolved with Pp NotApplicable is
    /// ready, while any other Pp value blocks capture.
    /// </summary>
    public bool IsCaptureReady =>
        FpResolution is SlotPositionResolution.Resolved or SlotPositionResolution.NotApplicable
        && PpResolution is SlotPositionResolution.Resolved or SlotPositionResolution.NotApplicable;

    public bool HasAnyDevices => AssignedFpDeviceIds.Length > 0 || AssignedPpDeviceIds.Length > 0;
}
