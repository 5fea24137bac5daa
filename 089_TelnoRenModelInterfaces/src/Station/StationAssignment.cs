/*
 * Holds one station's slot and pressure-pad slot assignments, its confidence and its per-position
 * outcomes.
 */
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

public sealed record StationAssignment
{
    public required ImmutableArray<PlateSlotAssignment> Slots               { get; init; }
    /// <summary>
    /// Defaults to Empty rather than a default ImmutableArray, which would throw when enumerated.
    /// </summary>
    public          ImmutableArray<PlateSlotAssignment> PressurePadSlots    { get; init; }
        = ImmutableArray<PlateSlotAssignment>.Empty;
    public required AutoAssignConfidence                Confidence          { get; init; }
    public required ImmutableArray<PositionOutcome>     PositionOutcomes    { get; init; }
}
