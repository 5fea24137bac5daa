/*
 * Pair of sync time points. As a readonly record struct it compares by value, and default gives
 * zero for both.
 */
using System;

namespace TelnoRen.Model.Interfaces.State;

public readonly record struct SyncInfo
{
    public TimeSpan SyncPointA { get; init; }
    public TimeSpan SyncPointB { get; init; }

    public SyncInfo(TimeSpan syncPointA, TimeSpan syncPointB)
    {
        SyncPointA = syncPointA;
        SyncPointB = syncPointB;
    }
}
