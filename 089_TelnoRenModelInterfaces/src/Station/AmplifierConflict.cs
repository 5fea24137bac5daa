namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Reports an amplifier deviceId that is already paired with a DAQ chassis under a DIFFERENT
/// station's hardware version.
/// </summary>
public sealed record AmplifierConflict(
    Guid   StationId,
    string AmplifierDeviceId,
    string? ChassisDeviceId,
    int    VersionNumber,
    string? VersionName,
    string? StationName);
