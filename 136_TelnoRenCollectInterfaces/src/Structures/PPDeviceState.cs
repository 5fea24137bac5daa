/*
 * Pressure pad device states (not initialized, initializing, idle and measuring) as carried by
 * StateChanged.
 */
namespace TelnoRen.Collect.Interfaces.Structures
{
    public enum PPDeviceState
    {
        NotInitialized,
        Initializing,
        Idle,
        Measuring
    }
}
