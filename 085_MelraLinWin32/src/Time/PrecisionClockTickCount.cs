/*
 * Gives milliseconds of uptime from the Windows tick count. The static constructor picks the
 * reader once: GetTickCount64 on Windows version 6.0 or later, otherwise the 32-bit GetTickCount
 * widened to ulong. GetTime returns the raw milliseconds and GetTimeSpan converts them.
 * CreateClock returns this same instance.
 */
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using Vanara.PInvoke;

namespace MelraLin.Win32.Time
{
    public sealed class PrecisionClockTickCount : IPrecisionClock
    {
        static readonly Func<ulong> Func;

        static PrecisionClockTickCount()
        {
            if (OperatingSystem.IsWindowsVersionAtLeast(6, 0, 0, 0))
            {
                // requires at least Vista or 2003 Windows Server
                Func = Kernel32.GetTickCount64;
            }
            else
            {
                // See https://docs.microsoft.com/en-us/windows/win32/dxtecharts/game-timing-and-multicore-processors
                Func = () => (ulong)Kernel32.GetTickCount();
            }
        }

        public void Dispose()
        {
        }

        public IPrecisionClock CreateClock(TimeSpan resolution)
        {
            return this;
        }

        /// <summary>
        /// Gets the epoch.
        /// </summary>
        public ClockEpoch Epoch => ClockEpoch.Uptime;

        /// <summary>
        /// The explicit interface member forwards to the public GetTimeSpan, so both paths give the
        /// same result.
        /// </summary>
        TimeSpan IPrecisionClock.GetTimeSpan()
        {
            return GetTimeSpan();
        }

        public long GetTime()
        {
            return (long)Func.Invoke();
        }

        /// <summary>
        /// Gets the TimeSpan clock
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetTimeSpan()
        {
            // FromMilliseconds turns the count into a TimeSpan; a reading of 1500 gives 1.5
            // seconds.
            return TimeSpan.FromMilliseconds(Func.Invoke());
        }

        public TimeSpan MinResolution => 16.ms();

        public TimeSpan MaxResolution => TimeSpan.MaxValue;
    }
}
