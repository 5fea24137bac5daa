/*
 * Converts station plate-slot assignments between the model's types and versioned settings
 * objects, and decides how far each slot's layout position is known. On load, V1 and V2 slot lists
 * are combined by device identifier, and a stored or inferred resolution kind becomes a
 * SlotPositionResolution. On save, slots or station pairings become V2 settings, each stamped with
 * its resolution as a string. That string is read back by InterpretV2, so the two name sets have
 * to stay matched.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TelnoRen.Model.Interfaces.Station;
using MotionCatalyst.Settings.Program;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.Model.Station;

public static class SensorPlatePersistenceAdapter
{
    public static Interfaces.Station.SlotPositionResolution InterpretV1FpResolution(
        IReadOnlyList<PlateSlotAssignment> fpSlots,
        bool isMultiPlateVersion,
        ImmutableArray<Guid> expectedPositionIds = default)
    {
        // A list with no slots has nothing to resolve, whatever the version.
        if (fpSlots.Count == 0)
            return new Interfaces.Station.SlotPositionResolution.NotApplicable();

        if (!isMultiPlateVersion)
            return new Interfaces.Station.SlotPositionResolution.NotApplicable();

        // These are the positions already known, in slot order. Duplicates are kept here even
        // though the set built below removes them.
        var resolvedIds = ImmutableArray.ToImmutableArray(
            fpSlots.Where(s => s.LayoutPositionId.HasValue).Select(s => s.LayoutPositionId!.Value));

        var hasNulls = fpSlots.Any(s => !s.LayoutPositionId.HasValue);

        // Every slot has a position, so the layout is fully known.
        if (!hasNulls)
            return new Interfaces.Station.SlotPositionResolution.Resolved();

        // Every slot lacks a position, so nothing can be placed without identifying the plates.
        if (resolvedIds.Length == 0)
            return new Interfaces.Station.SlotPositionResolution.RequiresIdentification();

        var resolvedSet = new HashSet<Guid>(resolvedIds);
        // With expected ids, the unresolved list holds the expected positions not yet taken. For
        // example, expected [A,B,C] with slots at A and B gives [C]. Without expected ids, it
        // holds one empty Guid per slot that has no position, so only its length tells how many
        // are unplaced.
        var unresolvedIds = !expectedPositionIds.IsDefaultOrEmpty
            ? ImmutableArray.ToImmutableArray(expectedPositionIds.Where(id => !resolvedSet.Contains(id)))
            : ImmutableArray.ToImmutableArray(
                fpSlots.Where(s => !s.LayoutPositionId.HasValue).Select(_ => Guid.Empty));

        return new Interfaces.Station.SlotPositionResolution.Partial(resolvedIds, unresolvedIds);
    }

    public static Interfaces.Station.SlotPositionResolution InterpretV1PpResolution(
        IReadOnlyList<PlateSlotAssignment> ppSlots)
    {
        _ = ppSlots;
        // Pressure-pad slots from V1 settings always read as NotApplicable.
        return new Interfaces.Station.SlotPositionResolution.NotApplicable();
    }

    public static Interfaces.Station.SlotPositionResolution InterpretV2(
        string resolutionKind,
        IReadOnlyList<PlateSlotAssignment> slots,
        ImmutableArray<Guid> expectedPositionIds = default)
    {
        // These strings are the same ones ResolutionKindString writes. Any other value, including
        // null-like or misspelled text, goes to V1 inference.
        return resolutionKind switch
        {
            "NotApplicable" => new Interfaces.Station.SlotPositionResolution.NotApplicable(),
            "RequiresIdentification" => new Interfaces.Station.SlotPositionResolution.RequiresIdentification(),
            "Resolved" => new Interfaces.Station.SlotPositionResolution.Resolved(),
            "Partial" => BuildPartialFromSlots(slots, expectedPositionIds),
            _ => FallbackV1Inference(resolutionKind, slots)
        };
    }

    // ── version detection & field mapping ────────────────────────────────

    public static int DetectSchemaVersion(object settingsInstance) => settingsInstance switch
    {
        PlateSlotAssignmentSettingV2 v2 => v2.SchemaVersion,
        CalibrationSnapshotSettingV2 v2 => v2.SchemaVersion,
        PlateSlotAssignmentSetting => 1,
        CalibrationSnapshotSetting => 1,
        _ => 0
    };

    public static PlateSlotAssignment ToSlotAssignment(PlateSlotAssignmentSettingV2 dto)
    {
        // Confidence and source are converted by numeric value, and a missing confidence stays
        // null. Unlike ToModelPlateSlot, a null position name is passed through unchanged.
        var confidence = dto.Confidence != null
            ? (AutoAssignConfidence)dto.Confidence.Value
            : (AutoAssignConfidence?)null;

        return new PlateSlotAssignment(
            dto.DeviceIdentifier,
            dto.LayoutPositionId,
            dto.PositionName,
            (PlateSlotSource)dto.Source,
            dto.AssignedAtUtc,
            confidence,
            dto.IsPressurePad);
    }

    // ── load logic (v1 + v2 merge) ───────────────────────────────────────

    public static IReadOnlyList<PlateSlotAssignment> MergeV1V2Slots(
        IReadOnlyList<PlateSlotAssignment> v1Slots,
        IReadOnlyList<PlateSlotAssignment> v2Slots)
    {
        // With no V2 data, the result is the V1 list with duplicate devices removed.
        if (v2Slots.Count == 0)
            return DeduplicateV1Slots(v1Slots);

        // V2 slots are returned as a copy without any duplicate check.
        if (v1Slots.Count == 0)
            return v2Slots.ToList();

        // Device identifiers are compared case-insensitively, so "FP1" in V2 hides "fp1" from V1.
        var v2DeviceIds = new HashSet<string>(v2Slots.Select(s => s.DeviceIdentifier), StringComparer.OrdinalIgnoreCase);
        var merged = new List<PlateSlotAssignment>(v2Slots);
        // V2 entries come first and win. For example, V2 [FP1] and V1 [fp1, FP2] merge to [V2 FP1,
        // V1 FP2].
        foreach (var v1Slot in DeduplicateV1Slots(v1Slots))
        {
            if (!v2DeviceIds.Contains(v1Slot.DeviceIdentifier))
                merged.Add(v1Slot);
        }

        return merged;
    }

    // ── save logic ───────────────────────────────────────────────────────

    public static ImmutableArray<PlateSlotAssignmentSettingV2> BuildFpSlotsV2FromState(
        StationAssignmentState state)
        => BuildSlotsV2FromPairings(state.FpSlotPairings, state.FpResolution, isPressurePad: false);

    public static ImmutableArray<PlateSlotAssignmentSettingV2> BuildPpSlotsV2FromState(
        StationAssignmentState state)
        => BuildSlotsV2FromPairings(state.PpSlotPairings, state.PpResolution, isPressurePad: true);

    /// <summary>
    /// The device identifiers are copied into a new list, and the schema version is fixed at 2.
    /// </summary>
    public static CalibrationSnapshotSettingV2 BuildCalibrationSnapshotV2(
        StationCalibrationSnapshot snapshot) => new()
    {
        SchemaVersion = 2,
        StationId = snapshot.StationId,
        CalibratedAtUtc = snapshot.CalibratedAtUtc,
        DeviceIdentifiers = snapshot.DeviceIdentifiers.ToList(),
    };

    public static ImmutableArray<PlateSlotAssignmentSettingV2> BuildSlotsV2FromSlots(
        IReadOnlyList<PlateSlotAssignment> slots,
        Interfaces.Station.SlotPositionResolution resolution,
        bool isPressurePad)
    {
        // An empty list gives an empty array even when the resolution is Partial or Resolved.
        if (slots.Count == 0)
            return ImmutableArray<PlateSlotAssignmentSettingV2>.Empty;

        // Every slot in the batch gets the same resolution kind. The Partial id lists are not
        // stored; on load, BuildPartialFromSlots rebuilds them from the slot positions.
        var resolutionKind = ResolutionKindString(resolution);

        var builder = ImmutableArray.CreateBuilder<PlateSlotAssignmentSettingV2>(slots.Count);
        foreach (var slot in slots)
        {
            builder.Add(new PlateSlotAssignmentSettingV2
            {
                SchemaVersion = 2,
                DeviceIdentifier = slot.DeviceIdentifier,
                LayoutPositionId = slot.LayoutPositionId,
                PositionName = slot.PositionName,
                Source = (PlateSlotAssignmentSource)slot.Source,
                AssignedAtUtc = slot.AssignedAtUtc,
                Confidence = slot.Confidence.HasValue ? (PlateSlotAssignmentConfidence)slot.Confidence.Value : null,
                IsPressurePad = isPressurePad,
                ResolutionKind = resolutionKind,
            });
        }

        return builder.ToImmutable();
    }

    // ── private helpers ──────────────────────────────────────────────────

    private static ImmutableArray<PlateSlotAssignmentSettingV2> BuildSlotsV2FromPairings(
        ImmutableArray<SlotDevicePairing> pairings,
        Interfaces.Station.SlotPositionResolution resolution,
        bool isPressurePad)
    {
        // An empty result is returned at once only for NotApplicable with no pairings.
        if (resolution is Interfaces.Station.SlotPositionResolution.NotApplicable && pairings.IsEmpty)
            return ImmutableArray<PlateSlotAssignmentSettingV2>.Empty;

        var resolutionKind = ResolutionKindString(resolution);

        var builder = ImmutableArray.CreateBuilder<PlateSlotAssignmentSettingV2>(pairings.Length);
        foreach (var p in pairings)
        {
            // A pairing has only a device and a position, so name, source, time and confidence are
            // not set here.
            builder.Add(new PlateSlotAssignmentSettingV2
            {
                SchemaVersion = 2,
                DeviceIdentifier = p.DeviceId,
                LayoutPositionId = p.LayoutPositionId,
                IsPressurePad = isPressurePad,
                ResolutionKind = resolutionKind,
            });
        }

        return builder.ToImmutable();
    }

    /// <summary>
    /// Any resolution subtype not listed is saved as "NotApplicable".
    /// </summary>
    private static string ResolutionKindString(Interfaces.Station.SlotPositionResolution resolution) => resolution switch
    {
        Interfaces.Station.SlotPositionResolution.NotApplicable => "NotApplicable",
        Interfaces.Station.SlotPositionResolution.RequiresIdentification => "RequiresIdentification",
        Interfaces.Station.SlotPositionResolution.Resolved => "Resolved",
        Interfaces.Station.SlotPositionResolution.Partial => "Partial",
        _ => "NotApplicable",
    };

    /// <summary>
    /// Keeps the first entry for each device identifier, compared case-insensitively, and preserves
    /// the original order. It logs one warning for each entry it drops.
    /// </summary>
    private static List<PlateSlotAssignment> DeduplicateV1Slots(IReadOnlyList<PlateSlotAssignment> slots)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var deduped = new List<PlateSlotAssignment>(slots.Count);

        foreach (var slot in slots)
        {
            if (!seen.Add(slot.DeviceIdentifier))
            {
                Log.Model.Warn($"Duplicate device assignment detected for device '{slot.DeviceIdentifier}' — keeping first entry, discarding duplicate.");
                continue;
            }

            deduped.Add(slot);
        }

        return deduped;
    }

    /// <summary>
    /// Rebuilds Partial from the positions stored on the slots, using the same rules as the V1
    /// Partial branch. Here it also applies when every slot has a position or none do.
    /// </summary>
    private static Interfaces.Station.SlotPositionResolution.Partial BuildPartialFromSlots(
        IReadOnlyList<PlateSlotAssignment> slots,
        ImmutableArray<Guid> expectedPositionIds)
    {
        var resolvedIds = slots.Where(s => s.LayoutPositionId.HasValue).Select(s => s.LayoutPositionId!.Value).ToImmutableArray();
        var resolvedSet = new HashSet<Guid>(resolvedIds);
        var unresolvedIds = !expectedPositionIds.IsDefaultOrEmpty
            ? ImmutableArray.ToImmutableArray(expectedPositionIds.Where(id => !resolvedSet.Contains(id)))
            : slots.Where(s => !s.LayoutPositionId.HasValue).Select(_ => Guid.Empty).ToImmutableArray();

        return new Interfaces.Station.SlotPositionResolution.Partial(resolvedIds, unresolvedIds);
    }

    private static Interfaces.Station.SlotPositionResolution FallbackV1Inference(
        string unrecognizedKind,
        IReadOnlyList<PlateSlotAssignment> slots)
    {
        Log.Model.Warn($"Unrecognized ResolutionKind '{unrecognizedKind}' in v2 settings — falling back to v1 inference.");

        // Pressure pads are excluded from this test, but the call below still receives every slot,
        // pads included.
        var hasForcePlates = slots.Any(s => !s.IsPressurePad);
        var hasResolvedIds = slots.Any(s => s.LayoutPositionId.HasValue);

        // A list made only of pressure pads, or an empty list, resolves to NotApplicable.
        if (!hasForcePlates)
            return new Interfaces.Station.SlotPositionResolution.NotApplicable();

        // Multi-plate is assumed when any position is stored or there is more than one slot. For
        // example, one slot with no position gives NotApplicable, and two slots with no positions
        // give RequiresIdentification.
        return InterpretV1FpResolution(slots, hasResolvedIds || slots.Count > 1);
    }

    /// <summary>
    /// Reads a V1 slot setting as the model's slot assignment (same conversion as Station's
    /// constructor: source and confidence by numeric value, a missing position name as "").
    /// </summary>
    public static PlateSlotAssignment ToModelPlateSlot(this PlateSlotAssignmentSetting s) => new(
        s.DeviceIdentifier,
        s.LayoutPositionId,
        s.PositionName ?? "",
        (PlateSlotSource)s.Source,
        s.AssignedAtUtc,
        s.Confidence.HasValue ? (AutoAssignConfidence?)s.Confidence.Value : null);
}
