namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Pairs a device with the layout position it occupies; a null
/// <see cref="LayoutPositionId"/> means the device holds no slot.
/// </summary>
public sealed record SlotDevicePairing(string DeviceId, Guid? LayoutPositionId);
