/*
 * Gives the range of clock resolutions, MinResolution to MaxResolution, as TimeSpans.
 */
using System;

namespace MelraLin.Utils.Time
{
    public interface IPrecisionClockCapabilities
    {
        TimeSpan MinResolution { get; }

        TimeSpan MaxResolution { get; }
    }
}
