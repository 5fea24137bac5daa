using System;

namespace TelnoRen.Utilities.Time
{
    /// <summary>
    /// Time helpers shared by the device and video code.
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Time since the system started, from the 64-bit tick count, so it does not wrap around
        /// after 24.9 days the way Environment.TickCount does. Millisecond resolution.
        /// </summary>
        public static TimeSpan SafeTickCount
        {
            get { return TimeSpan.FromMilliseconds(Environment.TickCount64); }
        }

        /// <summary>
        /// The shorter of two time spans.
        /// </summary>
        public static TimeSpan Min(TimeSpan a, TimeSpan b)
        {
            return a < b ? a : b;
        }
    }
}
