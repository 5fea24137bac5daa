/*
 * Hands out Stopwatch-based clocks and reports their resolution limits. It holds no state.
 */
using TelnoRen.Utilities.Time;

namespace MelraLin.Win32.Time
{
    /// <summary>
    /// Creates PrecisionClockQPC instances
    /// </summary>
    public sealed class PrecisionClockQPCFactory : IPrecisionClockFactory
    {
        public TimeSpan MinResolution => PrecisionClockQPC.MinResolution;

        public TimeSpan MaxResolution => PrecisionClockQPC.MaxResolution;

        public void Dispose()
        {
        }

        public IPrecisionClock CreateClock(TimeSpan resolution)
        {
            // The requested resolution is ignored. Each call returns a new clock over the same
            // Stopwatch counter.
            return new PrecisionClockQPC();
        }

        public IPrecisionClock CreateClock(bool highPrecision)
        {
            return new PrecisionClockQPC();
        }
    }
}
