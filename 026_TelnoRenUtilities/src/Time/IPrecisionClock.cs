using System;

namespace TelnoRen.Utilities.Time
{
    /// <summary>
    /// Origin of clock values; mixing values from clocks with different epochs gives meaningless
    /// differences.
    /// </summary>
    public enum ClockEpoch
    {
        Unknown,
        SystemTime,
        FileTime,
        DateTime,
        UnixTime,
        /// <summary>Time since the machine started (performance counter, tick count).</summary>
        Uptime,
        /// <summary>The system's wall clock, which can be set and so can jump.</summary>
        WallClock,
        /// <summary>The epoch of PrecisionDateTime.</summary>
        C2000Epoch,
        /// <summary>The DirectShow system reference clock.</summary>
        System,
    }

    /// <summary>
    /// <see cref="IPrecisionClock"/> provides a stateless, constant-time, strictly monotonic source of time.
    /// <para/>
    /// It is a central, injectable access point for time, guaranteeing that all clients share a
    /// consistent epoch/origin and that calls to <see cref="GetTimeSpan"/> always return values that are strictly
    /// increasing (no two calls ever return the same value) and never decrease.
    /// <para/>
    /// Callers must not assume anything about units or resolution: values are typically expressed in high-resolution
    /// time units (ticks), and <see cref="TimeSpan"/> exists only as a convenient (epoch-agnostic) helper for arithmetic
    /// and comparisons.
    /// </summary>
    public interface IPrecisionClock : IDisposable
    {
        /// <summary>
        /// Clients comparing times from separate clocks should check that their epochs match.
        /// </summary>
        ClockEpoch Epoch { get; }

        /// <summary>
        /// Successive calls never return the same or a smaller value.
        /// </summary>
        TimeSpan GetTimeSpan();
    }
}
