namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Ready has value zero, so an unset field reads as Ready.
/// </summary>
public enum StationReadiness { Ready, NeedsCalibration, Disconnected, Degraded }
