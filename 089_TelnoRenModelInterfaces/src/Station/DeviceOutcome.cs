/*
 * Pairs a device id with its outcome reason and an optional assigned station id.
 */
namespace TelnoRen.Model.Interfaces.Station;

public sealed record DeviceOutcome
{
    public required string                  DeviceId          { get; init; }
    public required DeviceOutcomeReason     Reason            { get; init; }
    public          Guid?                   AssignedStationId { get; init; }
}
