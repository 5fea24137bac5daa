using System;

namespace TelnoRen.Utilities.Time
{
    /// <summary>
    /// The finest time increment / resolution achievable by the current clock configuration.
    /// </summary>
    public interface IPrecisionClockCapabilities
    {
        /// <summary>
        /// The range of resolutions that can be requested through the clock configuration.
        /// </summary>
        TimeSpan MinResolution { get; }
        TimeSpan MaxResolution { get; }
    }
}
