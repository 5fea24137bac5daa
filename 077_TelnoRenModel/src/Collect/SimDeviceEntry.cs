namespace TelnoRen.Model.Collect;

/// <summary>
/// A persisted sim device entry: deterministic index, the stable user-facing label
/// ("Plate A"/"Pad B"), its kind, and its fabricated serial.
/// </summary>
public sealed record SimDeviceEntry(int Index, string Label, SimDeviceKind Kind, string Serial);
