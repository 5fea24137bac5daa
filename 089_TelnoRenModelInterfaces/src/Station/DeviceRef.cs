namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Identity of one available or selected capture device.
/// </summary>
public readonly record struct DeviceRef(DeviceKind Kind, string Id);
