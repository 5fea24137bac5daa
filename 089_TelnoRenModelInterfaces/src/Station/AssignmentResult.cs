namespace TelnoRen.Model.Interfaces.Station;

public abstract record AssignmentResult
{
    /// <summary>
    /// Only the nested records can reach this private constructor, so the outcomes below form a
    /// closed set that callers can switch over exhaustively.
    /// </summary>
    private AssignmentResult() { }

    public sealed record Assigned(Guid StationId, string DeviceId) : AssignmentResult;
    
    public sealed record MovedFromStation(Guid FromStationId, string FromStationName, Guid ToStationId) : AssignmentResult;
    public sealed record ReplacedExisting(string OldDeviceId, Guid StationId) : AssignmentResult;
    
    public sealed record Conflict(Guid ExistingStationId, string ExistingStationName) : AssignmentResult;
    public sealed record StationNotFound(Guid RequestedStationId) : AssignmentResult;
    /// <summary>
    /// Carries no fields, unlike the other outcomes.
    /// </summary>
    public sealed record InvalidDevice() : AssignmentResult;
}
