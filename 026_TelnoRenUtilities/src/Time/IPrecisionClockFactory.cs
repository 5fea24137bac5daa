/*
 * Creates precision clocks, optionally high-precision, and reports their supported resolution
 * limits.
 */
using System;

namespace TelnoRen.Utilities.Time
{
    public interface IPrecisionClockFactory : IPrecisionClockCapabilities, IDisposable
    {
        IPrecisionClock CreateClock(bool highPrecision);
    }
}
