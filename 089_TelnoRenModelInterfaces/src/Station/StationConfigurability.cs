namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Whether the user may open Configure for a station right now.
/// </summary>
public sealed record StationConfigurability(
    Guid StationId,
    bool IsConfiguredEnoughToShowConfigure,
    bool CanConfigureNow,
    StationConfigurabilityBusyReason BusyReason,
    bool LastCommittedAssignmentComplete
);
