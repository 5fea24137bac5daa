/*
 * Finds the chain of timelines from a starting timeline down to a target. Also bounds a time to a
 * timeline's range: no bound, its full span, or its trimmed span.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils.Extensions;

namespace MelraLin.TimeLine;

public static class TimeLineExtensions
{
    // returns the path from timeLineGroup to timeLine
    public static IEnumerable<ITimeLine> GetPathTo(this ITimeLine timeLineGroup, ITimeLine timeLine)
    {
        // Groups hand the search to GetPathBetween; a plain timeline yields itself only when it is
        // the target and otherwise throws. As an iterator, nothing runs and nothing throws until
        // the result is enumerated.
        switch (timeLineGroup)
        {
            // if current is group, continue traversal
            case ITimeLineGroup timeLineGroup1:
                {
                    foreach (var t in timeLineGroup1.GetPathBetween(timeLine))
                        yield return t;
                    break;
                }
            // if current is found, break and return full path
            case var _ when timeLineGroup == timeLine:
                yield return timeLine;
                break;
            default:
                throw new ArgumentException("unknown error");
        }
    }

    #region Clamp

    public static SelfTime ClampTime(this ITimeLineGroup timeLine, TimeSpan time, Clamp clamp)
    {
        switch (clamp)
        {
            case Clamp.None:
                return new SelfTime(time);
            // Example: with a Duration of 10 s, 12 s clamps to 10 s and -1 s clamps to 0.
            case Clamp.Untrimmed:
                // for groups, clamp to the duration
                return new SelfTime(time.Clamp(TimeSpan.Zero, timeLine.Duration));
            case Clamp.Trimmed:
                return new SelfTime(time.Clamp(timeLine.CalculateGroupStart(clamp), timeLine.CalculateGroupEnd(clamp)));
            default:
                throw new ArgumentOutOfRangeException(nameof(clamp));
        }
    }

    public static SelfTime ClampTime(this ITimeLineGroup timeLine, SelfTime time, Clamp clamp)
    {
        return timeLine.ClampTime(time.Time, clamp);
    }

    /// <summary>
    /// Overload choice follows the static type. A group held as ITimeLine, like the root in
    /// TimeLineCalculations, is bounded here by CalculateStart and CalculateEnd, not by the group
    /// rules above.
    /// </summary>
    public static SelfTime ClampTime(this ITimeLine timeLine, TimeSpan time, Clamp clamp)
    {
        switch (clamp)
        {
            case Clamp.None:
                return new SelfTime(time);
            case Clamp.Untrimmed:
            case Clamp.Trimmed:
                return new SelfTime(time.Clamp(timeLine.CalculateStart(clamp), timeLine.CalculateEnd(clamp)));
            default:
                throw new ArgumentOutOfRangeException(nameof(clamp));
        }
    }

    public static SelfTime ClampTime(this ITimeLine timeLine, SelfTime time, Clamp clamp)
    {
        return timeLine.ClampTime(time.Time, clamp);
    }

    #endregion
}
