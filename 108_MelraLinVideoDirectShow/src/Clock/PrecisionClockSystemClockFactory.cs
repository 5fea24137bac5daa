/*
 * Creates PrecisionClockSystemClock instances. A high-precision request asks for the multimedia
 * timer's minimum period at construction, while other requests keep the default resolution.
 */
using TelnoRen.Utilities.Time;
using System;

namespace MelraLin.Video.DirectShow.Clock;
public sealed class PrecisionClockSystemClockFactory : IPrecisionClockFactory
{
    public TimeSpan MinResolution => PrecisionClockSystemClock.MinResolution;
    public TimeSpan MaxResolution => PrecisionClockSystemClock.MaxResolution;

    /// <summary>
    /// Holds nothing, so there is nothing to release. Each created clock must be disposed by its
    /// caller.
    /// </summary>
    public void Dispose()
    {

    }


    public IPrecisionClock CreateClock(bool highPrecision)
    {
        return highPrecision switch
        {
            true => new PrecisionClockSystemClock(MinResolution),
            false => new PrecisionClockSystemClock(),
        };
    }
}
