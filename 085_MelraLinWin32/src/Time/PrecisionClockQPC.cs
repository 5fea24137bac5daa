using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using System.Diagnostics;

namespace MelraLin.Win32.Time
{
    /// <summary>
    /// Precision clock implementation that uses .NET Stopwatch (Windows QPC)
    /// </summary>
    public sealed class PrecisionClockQPC : IPrecisionClock
    {
        /// <summary>
        /// The counter frequency is fixed for the session, so it is read once.
        /// </summary>
        static readonly long Frequency = Stopwatch.Frequency;
        /// <summary>
        /// Converts counter ticks to 100 ns TimeSpan ticks. Example: a 10 MHz counter gives a
        /// factor of 1.0, and 3,579,545 Hz gives about 2.79.
        /// </summary>
        static readonly double TicksPerStopwatchTick = 10000000.0 / Frequency;

        /// <summary>
        /// Indicates whether the timer is based on a high-resolution performance counter.
        /// <para>see: https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.stopwatch.isHighResolution#remarks</para>
        /// </summary>
        public static bool IsHighResolution => Stopwatch.IsHighResolution;


        /// <summary>
        /// Resolution (milliseconds) of the timer
        /// <para>https://docs.microsoft.com/en-us/windows/win32/dxtecharts/game-timing-and-multicore-processors#performance-counter</para>
        /// </summary>
        public static TimeSpan MinResolution => TimeSpan.FromTicks((long)Math.Ceiling(TicksPerStopwatchTick));
        
        /// <summary>
        /// Maximum resolution (milliseconds) of the timer
        /// </summary>
        public static TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);

        /// <summary>
        /// Gets the epoch.
        /// </summary>
        public ClockEpoch Epoch => ClockEpoch.Uptime;

        /// <summary>
        /// Calculate the TimeSpan
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetTimeSpan()
        {
            // The timestamp counts from boot, matching the Uptime epoch. Multiplying in double
            // keeps fractional factors.
            var ticksPerSecond = Stopwatch.GetTimestamp() * TicksPerStopwatchTick;
            // The cast truncates toward zero, dropping any part of a 100 ns tick.
            var ticks = (long)ticksPerSecond;
            return TimeSpan.FromTicks(ticks);
        }

        /// <summary>
        /// No-op
        /// </summary>
        public void Dispose()
        {
        }
    }
}
