namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// The outcome of one position match attempt, succeed or fail.
/// </summary>
public sealed record PositionOutcome
{
    /// <summary>
    /// The position's ID within the layout's topology.
    /// </summary>
    public required Guid PositionId { get; init; }

    /// <summary>
    /// Why the match for this position succeeded or failed, as one reason value.
    /// </summary>
    public required DeviceOutcomeReason Reason { get; init; }
}
