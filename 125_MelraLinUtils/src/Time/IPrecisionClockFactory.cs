using System;

namespace MelraLin.Utils.Time
{
    public interface IPrecisionClockFactory : IPrecisionClockCapabilities, IDisposable
    {
        /// <summary>
        /// Picks a high- or normal-precision clock. The caller owns and disposes the clock.
        /// </summary>
        IPrecisionClock CreateClock(bool highPrecision);
    }
}
