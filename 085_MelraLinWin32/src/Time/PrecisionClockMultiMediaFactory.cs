/*
 * Hands out multimedia-timer clocks and reports that clock type's resolution limits. It holds no
 * state, so Dispose does nothing.
 */
using TelnoRen.Utilities.Time;

namespace MelraLin.Win32.Time
{
    /// <summary>
    /// Creates PrecisionClockMultiMedia instances
    /// </summary>
    public sealed class PrecisionClockMultiMediaFactory : IPrecisionClockFactory
    {
        public TimeSpan MinResolution => PrecisionClockMultiMedia.MinResolution;

        public TimeSpan MaxResolution => PrecisionClockMultiMedia.MaxResolution;

        public void Dispose()
        {
        }

        public IPrecisionClock CreateClock(TimeSpan resolution)
        {
            return new PrecisionClockMultiMedia(resolution);
        }

        public IPrecisionClock CreateClock(bool highPrecision)
        {
            // High precision picks the smallest supported resolution. Otherwise the parameterless
            // constructor is used, with whatever resolution it sets.
            if (highPrecision)
                return new PrecisionClockMultiMedia(MinResolution);
            
            return new PrecisionClockMultiMedia();
        }
    }
}
