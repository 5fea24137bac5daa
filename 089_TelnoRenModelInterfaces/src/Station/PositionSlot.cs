namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Where a device has been assigned within the current layout.
/// </summary>
public sealed record PlateSlotAssignment(
    string DeviceIdentifier,
    Guid?  LayoutPositionId,
    string PositionName,
    PlateSlotSource Source,
    DateTime AssignedAtUtc = default,
    AutoAssignConfidence? Confidence = null,
    bool   IsPressurePad = false)
{
    /// <summary>
    /// The kind of device in this slot: a pressure pad or a force plate.
    /// </summary>
    public DeviceKind DeviceType => IsPressurePad ? DeviceKind.PressurePad : DeviceKind.ForcePlate;
}

/// <summary>
/// A diagram position with its current device assignment and link state, for the UI.
/// </summary>
public sealed record PositionState
{
    /// <summary>
    /// The position's ID in the layout, the same key a slot assignment and pairing use.
    /// </summary>
    public required Guid   LayoutPositionId { get; init; }
    public required string PositionName { get; init; }

    /// <summary>
    /// Null when no device is assigned to this position; the display name is still required.
    /// </summary>
    public required string? DeviceIdentifier { get; init; }
    public required string DeviceDisplayName { get; init; }
    public required DeviceConnectionState ConnectionState { get; init; }

    /// <summary>
    /// Null when the position has no assignment, so the source is unknown.
    /// </summary>
    public required PlateSlotSource? AssignmentSource { get; init; }
    /// <summary>
    /// Required even when nothing is assigned, unlike the nullable confidence on a slot assignment.
    /// </summary>
    public required AutoAssignConfidence Confidence { get; init; }
}
