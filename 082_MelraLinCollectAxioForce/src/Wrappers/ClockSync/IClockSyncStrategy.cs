using System;

namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

/// <summary>
/// Converts a device-side monotonic microsecond timestamp into the host clock.
/// </summary>
public interface IClockSyncStrategy : IDisposable
{
    /// <summary>Identifier for diagnostics.</summary>
    string Name { get; }

    /// <summary>
    /// True when an offset estimate is available.
    /// </summary>
    bool IsSynchronized { get; }

    /// <summary>
    /// Current offset between device time and host time.
    /// Undefined when <see cref="IsSynchronized"/> is false.
    /// </summary>
    TimeSpan ClockOffset { get; }

    /// <summary>
    /// Run a synchronization round.
    /// </summary>
    bool Synchronize();

    /// <summary>
    /// Convert a device-stamped microsecond timestamp to a host <see cref="TimeSpan"/>.
    /// </summary>
    TimeSpan ConvertToSystemTime(ulong sdkTimestampMicros);
}
