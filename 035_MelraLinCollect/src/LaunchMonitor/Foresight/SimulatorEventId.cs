/*
 * Numeric event codes for simulator messages, with zero kept for an event that is not recognized.
 */
namespace MelraLin.Collect.LaunchMonitor.Foresight
{
    public enum SimulatorEventId
    {
        Unknown = 0,
        ShotReceived = 1,
        ScreenImpact = 2,
        SpinReceived = 3,
        LaunchMonitorStatusChanged = 4,
        HmtDataReceived = 5
    }
}
