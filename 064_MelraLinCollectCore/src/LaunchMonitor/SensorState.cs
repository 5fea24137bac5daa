/*
 * Mutable holder for a sensor state text, "N/A" until set.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class SensorState
{
    public SensorState()
    {
        StateString = "N/A";
    }

    public string StateString { get; set; }
}
