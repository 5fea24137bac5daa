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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    PlateReconnected = PlateConnected,
    Switch = StationSwitch,
    OverrideActivated = OverrideSet,
    AutoSwitch = 9,
    StationHardwareDegraded = 10,
    // A plain informational entry (071 ExplorerTakeVM: a take moved to another station).
    Info = 11,
}
