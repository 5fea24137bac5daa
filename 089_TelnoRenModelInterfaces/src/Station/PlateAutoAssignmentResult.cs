/*
 * Carries a confidence level with the slot assignments made, leftover device ids and unfilled
 * position ids.
 */
namespace TelnoRen.Model.Interfaces.Station;

public sealed class PlateAutoAssignmentResult
{
    public AutoAssignConfidence                   Confidence           { get; init; }
    /// <summary>
    /// Each list defaults to an empty array, so a list left unset reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<PlateSlotAssignment>     Assignments          { get; init; } = Array.Empty<PlateSlotAssignment>();
    public IReadOnlyList<string>                  UnassignedDeviceIds  { get; init; } = Array.Empty<string>();
    public IReadOnlyList<Guid>                    UnfilledPositionIds  { get; init; } = Array.Empty<Guid>();
}
