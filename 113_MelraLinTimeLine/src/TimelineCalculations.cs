using System;
using System.Collections.Generic;

namespace MelraLin.TimeLine;

public static class TimeLineCalculations
{
    /// <summary>
    /// Maps a time on the last timeline in the path up to the root. A path of one timeline returns
    /// the time unchanged, or clamped when clampLocal asks for it.
    /// </summary>
    public static RootTime CalcPosForNestedTimelineRelativeToRoot(IReadOnlyList<ITimeLine> pathFromRootToTimeLine, SelfTime inTime, Clamp clampLocal, Clamp clampGlobal)
    {
        // if root is current
        if (pathFromRootToTimeLine.Count == 1)
        {
            var root = pathFromRootToTimeLine[0];

            return clampLocal switch
            {
                Clamp.None => new RootTime(inTime.Time),
                Clamp.Untrimmed => new RootTime(root.ClampTime(inTime, Clamp.Untrimmed).Time),
                Clamp.Trimmed => new RootTime(root.ClampTime(inTime, Clamp.Trimmed).Time),
                _ => throw new ArgumentOutOfRangeException(nameof(clampLocal))
            };
        }

        // Each step takes outTime from the previous group step; the order follows the path from
        // the parent of the last entry back to index 0.
        var outTime = inTime.Time;

        // everthing between root(not root THE root) to self is a group
        for (var i = pathFromRootToTimeLine.Count - 2; i >= 0; i--)
        {
            // Every entry except the last must be a group, or the cast throws
            // InvalidCastException.
            var currentTimeLine = (ITimeLineGroup) pathFromRootToTimeLine[i];
            var childTimeLine = pathFromRootToTimeLine[i + 1];

            outTime = currentTimeLine.GetRootTime(new SelfTime(outTime), childTimeLine, clampLocal, clampGlobal).Time;
        }

        return new RootTime(outTime);
    }

    /// <summary>
    /// Needs at least two entries, because the parent is the next-to-last entry.
    /// </summary>
    public static ParentTime CalcPosForNestedTimelineRelativeToParent(IReadOnlyList<ITimeLine> pathFromRootToTimeLine, SelfTime inTime, Clamp clampLocal, Clamp clampGlobal)
    {
        if (pathFromRootToTimeLine.Count == 0)
            throw new ArgumentException("timeline path is empty", nameof(pathFromRootToTimeLine));

        if (pathFromRootToTimeLine.Count < 2)
            throw new ArgumentException("timeline does not have a parent", nameof(pathFromRootToTimeLine));

        var parentTimeLine = (ITimeLineGroup) pathFromRootToTimeLine[pathFromRootToTimeLine.Count - 2];
        var childTimeLine = pathFromRootToTimeLine[pathFromRootToTimeLine.Count - 1];

        // The self time is passed to GetRootTime, so the parent group does the single-level mapping.
        return new ParentTime(parentTimeLine.GetRootTime(inTime, childTimeLine, clampLocal, clampGlobal).Time);
    }

    /// <summary>
    /// Maps a root time down to the last timeline in the path. A path of one timeline returns the
    /// time unchanged or clamped.
    /// </summary>
    public static SelfTime CalcPosForNestedTimelineRelativeToSelf(IReadOnlyList<ITimeLine> pathFromRootToTimeLine, RootTime rootTime, Clamp clampLocal, Clamp clampGlobal)
    {
        // if root is current
        if (pathFromRootToTimeLine.Count == 1)
        {
            var root = pathFromRootToTimeLine[0];

            return clampLocal switch
            {
                Clamp.None => new SelfTime(rootTime.Time),
                Clamp.Untrimmed => root.ClampTime(rootTime.Time, Clamp.Untrimmed),
                Clamp.Trimmed => root.ClampTime(rootTime.Time, Clamp.Trimmed),
                _ => throw new ArgumentOutOfRangeException(nameof(clampLocal))
            };
        }

        var outTime = rootTime.Time;

        // everthing between root(not root THE root) to self is a group
        for (var i = 0; i < pathFromRootToTimeLine.Count - 1; i++)
        {
            var currentTimeLine = (ITimeLineGroup) pathFromRootToTimeLine[i];
            var childTimeLine = pathFromRootToTimeLine[i + 1];

            outTime = currentTimeLine.GetSelfTime(new RootTime(outTime), childTimeLine, clampLocal, clampGlobal).Time;
        }

        return new SelfTime(outTime);
    }
}
