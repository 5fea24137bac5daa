using System;

namespace TelnoRen.Utilities.Time
{
    /// <summary>
    /// Represents clock resolution configuration. While the returned <see cref="IDisposable"/> remains undisposed,
    /// all clients are guaranteed to receive timer ticks based on the specified resolution.
    /// Note that it is only ensured that the actual resolution is not finer than the requested resolution.
    /// </summary>
    public interface IPrecisionClockConfig
    {
        /// <summary>
        /// The requested resolution is a lower bound and holds only until the returned handle is
        /// disposed.
        /// </summary>
        IDisposable AdviseRequiredResolution(TimeSpan resolution);
    }
}
