using System;

namespace MelraLin.Utils.Time
{
    /// <summary>
    /// A strictly monotonic source of time: successive calls to <see cref="GetTimeSpan"/> never
    /// return the same or a smaller value. Values only compare with values of a clock of the same
    /// <see cref="Epoch"/>.
    /// </summary>
    public interface IPrecisionClock : IDisposable
    {
        ClockEpoch Epoch { get; }

        TimeSpan GetTimeSpan();
    }
}
