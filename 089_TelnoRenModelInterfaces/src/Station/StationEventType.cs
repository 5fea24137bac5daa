namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Categories passed to IStationEventLog.Log alongside a free-text description.
/// </summary>
public enum StationEventType
{
    PlateConnected,
    PlateDisconnected,
    CalibrationPerformed,
    StationSwitch,
    OverrideSet,
    OverrideCleared,
    CaptureBlocked,
    SessionReset,
    ReadinessChanged,
}
