/*
 * Immutable value snapshot of a device's drift, elapsed sync time and rejection count.
 */
using System;

namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

public sealed record AxioForceDeviceSyncSnapshot(
    double DriftPpm,
    TimeSpan SinceLastSync,
    int ConsecutiveRejections)
{
    /// <summary>
    /// Set only through an object initializer or a with-expression, and stays zero when omitted.
    /// </summary>
    public long LastSyncClockTicks { get; init; }
}
