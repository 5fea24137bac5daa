/*
 * Reads wall-clock time from GetSystemTimePreciseAsFileTime as a TimeSpan. The static constructor
 * probes the entry point once, before first use, and records the result in IsAvailable. Every read
 * checks that flag and throws NotSupportedException when the function is missing.
 */
using TelnoRen.Utilities.Time;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.Time
{
    /// <summary>
    /// Implements time via GetSystemTimePreciseAsFileTime
    /// </summary>
    public sealed class PrecisionClockSystemTimePrecise : IPrecisionClock
    {
        /// <summary>
        /// Indicates whether the timer is available on the OS 
        /// </summary>
        public static bool IsAvailable { get; private set; }

        static PrecisionClockSystemTimePrecise()
        {
            EnsureFeatureIsSupported();
        }

        [DllImport("Kernel32.dll", EntryPoint = "GetSystemTimePreciseAsFileTime")]
        static extern void GetSystemTimePreciseAsFileTime(out long filetime);

        long GetTime()
        {
            if (!IsAvailable)
                throw new NotSupportedException("Only supported on operating systems >= Window 8");

            var dateTime = default(long);
            GetSystemTimePreciseAsFileTime(out dateTime);

            return dateTime;
        }

        /// <summary>
        /// Gets the epoch.
        /// </summary>
        public ClockEpoch Epoch => ClockEpoch.WallClock;

        public TimeSpan GetTimeSpan()
        {
            // A FILETIME value counts 100-nanosecond intervals, the same unit as TimeSpan ticks,
            // so it converts without scaling. For example, 10,000,000 becomes one second.
            return TimeSpan.FromTicks(GetTime());
        }

        public void Dispose()
        {
        }

        static void EnsureFeatureIsSupported()
        {
            try
            {
                // A missing export shows up as EntryPointNotFoundException on the first call, so
                // one throwaway call is enough to detect support.
                GetSystemTimePreciseAsFileTime(out var _);
                IsAvailable = true;
            }
            catch (EntryPointNotFoundException) // if not running on Windows 8 or newer
            {
                IsAvailable = false;
            }
        }
    }
}
