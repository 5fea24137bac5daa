/*
 * Four tracker states; Undefined is zero, so default reads Undefined.
 */
namespace TelnoRen.Model.Hardware.LaunchMonitor;

public enum LaunchMonitorTrackerState
{
    Undefined,
    Idle,
    TrackConfirmed,
    TrackComplete,
}
