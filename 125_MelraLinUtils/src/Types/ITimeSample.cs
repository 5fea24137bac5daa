using System;

namespace MelraLin.Utils.Types
{
    public interface ITimeSample
    {
        /// <summary>
        /// The time in epoch ticks relative to an arbitrary start time
        /// </summary>
        TimeSpan Time { get; }
    }

    /// <summary>
    /// Constraining TSelf lets retiming return the concrete sample type, not just the interface.
    /// </summary>
    public interface ITimeSample<out TSelf> : ITimeSample
        where TSelf : ITimeSample
    {
        /// <summary>
        /// This returns a copy with the new time and the same data, as the implementing type
        /// defines it.
        /// </summary>
        TSelf WithTime(TimeSpan t);
    }
}
