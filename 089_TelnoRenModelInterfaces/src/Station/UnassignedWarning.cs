namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Warning about unassigned items: their count and whether the warning is meaningful.
/// </summary>
public sealed record UnassignedWarning(int Count, bool IsMeaningful)
{
    /// <summary>
    /// A zero count and a false flag mean there is nothing to warn about.
    /// </summary>
    public static UnassignedWarning None { get; } = new(Count: 0, IsMeaningful: false);
}
