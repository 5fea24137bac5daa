using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A span of time between Start and End; Duration is End minus Start.
    /// </summary>
    public interface ITimeInterval {
        TimeSpan Start { get; }

        TimeSpan End { get; }

        TimeSpan Duration { get; }
    }
}
