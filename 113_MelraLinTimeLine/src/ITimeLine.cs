/*
 * Contract for a timeline that exposes its duration, the amounts trimmed at each end and its
 * resolution, with events that carry the timeline and a TimeSpan when duration or resolution
 * changes.
 */
using System;

namespace MelraLin.TimeLine
{
  public interface ITimeLine
  {
    event Action<ITimeLine, TimeSpan> DurationChanged;
    event Action<ITimeLine, TimeSpan> ResolutionChanged;
    TimeSpan Duration { get; }
    TimeSpan TrimEndAmount { get; } // trim from end
    TimeSpan TrimStartAmount { get; } // trim from start
    TimeSpan Resolution { get; }
  }
}
