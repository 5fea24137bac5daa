/*
 * Immutable record of a tracker state text, defaulting to "N/A".
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed record TrackerState(string StateString)
{
    public TrackerState() : this ("N/A")
    {
    }
}
