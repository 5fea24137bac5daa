namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Switcher's user-facing UI state during an in-flight station switch.
/// <see cref="Idle"/> has all fields null/false.
/// </summary>
public sealed record StationSwitchStatus(
    StationSwitchState State,
    string? TargetStationName,
    string? ErrorMessage,
    bool CanRetry)
{
    /// <summary>The canonical idle status. Use this rather than allocating new idle records.</summary>
    public static readonly StationSwitchStatus Idle = new(
        State: StationSwitchState.Idle,
        TargetStationName: null,
        ErrorMessage: null,
        CanRetry: false);
}
