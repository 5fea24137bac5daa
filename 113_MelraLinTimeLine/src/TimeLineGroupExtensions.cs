/*
 * Tree-walking and time-arithmetic helpers for timeline groups: breadth-first searches over
 * Children, conversion of times between a child and its group through the child's offset,
 * alignment of children at sync points, and start, end and trimmed-duration calculations under a
 * Clamp mode. Group extents are derived from Children, GetTimeLineOffset and each child's own
 * Duration and trims. SyncTimeLines with SelfTime points resets all offsets and converts the
 * points before delegating to the RootTime overload, which writes the offsets.
 */
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.TimeLine;

// Inside the namespace, so its MinBy/MaxBy come before System.Linq's (implicit usings).
using MelraLin.Utils.Extensions;

public static class TimeLineGroupExtensions
{
    
    /// <summary>
    /// Breadth-first listing that includes the group itself first, then its children, then
    /// grandchildren; a timeline reachable through several groups is listed once per path.
    /// </summary>
    public static IEnumerable<ITimeLine> FindAllNodes(this ITimeLineGroup timeLineGroup)
    {
        var mainQueue = new Queue<ITimeLine>();

        mainQueue.Enqueue(timeLineGroup);
        var allNodes = new List<ITimeLine>();

        while (mainQueue.Count != 0)
        {
            var timeLine = mainQueue.Dequeue();
            allNodes.Add(timeLine);

            if (timeLine is ITimeLineGroup subGroup)
            {
                foreach (var child in subGroup.Children)
                {
                    mainQueue.Enqueue(child);
                }
            }
        }

        return allNodes;
    }

    /// <summary>
    /// Maps each descendant to the group whose Children holds it; the starting group is not a key,
    /// and when a timeline sits in several groups the last one visited wins.
    /// </summary>
    public static Dictionary<ITimeLine, ITimeLineGroup> GenerateParentLookupDict(this ITimeLineGroup timeLineGroup)
    {
        var mainQueue = new Queue<ITimeLine>();

        mainQueue.Enqueue(timeLineGroup);
        var parentDictionary = new Dictionary<ITimeLine, ITimeLineGroup>();

        while (mainQueue.Count != 0)
        {
            var timeLine = mainQueue.Dequeue();

            if (timeLine is ITimeLineGroup subGroup)
            {
                foreach (var child in subGroup.Children)
                {
                    mainQueue.Enqueue(child);
                    parentDictionary[child] = subGroup;
                }
            }
        }
        
        return parentDictionary;
    }
    
    /// <summary>
    /// Breadth-first search by reference identity, recording parents as it goes so the path can be
    /// rebuilt; returns the groups from this one down to the target inclusive, just this group when
    /// the target is the group itself, or an empty sequence when it is not found.
    /// </summary>
    public static IEnumerable<ITimeLine> GetPathBetween(this ITimeLineGroup timeLineGroup, ITimeLine timeLine)
    {
        var mainQueue = new Queue<ITimeLine>();

        mainQueue.Enqueue(timeLineGroup);
        var parentDictionary = new Dictionary<ITimeLine, ITimeLineGroup>();

        while (mainQueue.Count != 0)
        {
            var node = mainQueue.Dequeue();

            if (ReferenceEquals(node, timeLine))
            {
                return GetPathByBacktracking(timeLineGroup, node, parentDictionary);
            }
            
            if (node is ITimeLineGroup subGroup)
            {
                foreach (var child in subGroup.Children)
                {
                    mainQueue.Enqueue(child);
                    parentDictionary[child] = subGroup;
                }
            }
        }
        
        return [];
    }

    /// <summary>
    /// Converts a child-local time to group time: clamp in the child, add the child's offset, then
    /// clamp in the group. With offset 2s and local time 3s, the group time before group clamping
    /// is 5s.
    /// </summary>
    public static RootTime GetRootTime(this ITimeLineGroup group, SelfTime timeLineTime, ITimeLine timeLine, Clamp clampLocal, Clamp clampGlobal)
    {
        var offset = group.GetTimeLineOffset(timeLine);
        SelfTime localTime = timeLine.ClampTime(timeLineTime, clampLocal); 
        SelfTime global = offset + localTime;
        RootTime rootTime = new(group.ClampTime(global, clampGlobal).Time);
        return rootTime;
    }

    /// <summary>
    /// Inverse of GetRootTime with the steps in reverse order: clamp in the group, subtract the
    /// offset, then clamp in the child.
    /// </summary>
    public static SelfTime GetSelfTime(this ITimeLineGroup group, RootTime rootTime, ITimeLine timeLine, Clamp clampLocal, Clamp clampGlobal)
    {
        var offset = group.GetTimeLineOffset(timeLine);
        SelfTime global = group.ClampTime(rootTime.Time, clampGlobal);
        SelfTime localTime = global - offset;
        return timeLine.ClampTime(localTime, clampLocal);
    }

    /// <summary>
    /// Every child gets sync point zero, so the earliest is zero and each offset becomes -(0 - 0) =
    /// 0.
    /// </summary>
    public static void ResetSync(this ITimeLineGroup timeLineGroup)
    {
        var syncPoints = new Dictionary<ITimeLine, RootTime>();
        foreach (var te in timeLineGroup.Children)
        {
            syncPoints[te] = 0.s().AsRootTime();
        }

        SyncTimeLines(timeLineGroup, syncPoints);
    }
    
    public static void SyncTimeLines(
        this ITimeLineGroup timeLineGroup,
        Dictionary<ITimeLine, SelfTime> syncPoints,
        Clamp clampLocal = Clamp.None,
        Clamp clampGlobal = Clamp.None)
    {
        // Offsets are zeroed before the conversion below, so every ToRootTime call sees each child
        // at offset zero; children missing from syncPoints stay at zero.
        timeLineGroup.ResetSync();
        var trueSyncPoints = new Dictionary<ITimeLine, RootTime>();
        foreach(var kvp in syncPoints)
        {
            trueSyncPoints[kvp.Key] = kvp.Value.ToRootTime(kvp.Key, timeLineGroup, clampLocal, clampGlobal);
        }
        
        SyncTimeLines(timeLineGroup, trueSyncPoints);
    }

    public static void SyncTimeLines(
        this ITimeLineGroup timeLineGroup,
        Dictionary<ITimeLine, RootTime> syncPoints)
    {
        // An empty dictionary leaves every offset as it is, since Min needs at least one element.
        if (syncPoints.Count == 0)
            return;
        TimeSpan actualEarliest = syncPoints.Min(v => v.Value.Time);
        
        foreach (var (te, marks) in syncPoints)
        {
            // Each child is shifted back by how far its mark lies after the earliest mark, so all
            // marks land on the earliest one: marks 5s and 2s give offsets -3s and 0s, putting
            // both at 2s. Children not in syncPoints keep their current offsets.
            TimeSpan offset = -(marks.Time - actualEarliest);
            timeLineGroup.SetTimeLineOffset(te, offset);
        }
    }

    /// <summary>
    /// Returns the smallest progress among the given positions, clamped to 0..1, and 1 when
    /// positions is empty. A position at or past the child's end, both mapped to group time, counts
    /// as 1; otherwise it is measured from the trimmed group start as a fraction of the trimmed
    /// group duration. With trimmed start 1s, trimmed duration 10s and a position at 6s in group
    /// time the progress is 0.5.
    /// </summary>
    public static double CalculateTotalProgress(this ITimeLineGroup timeLineGroup, Dictionary<ITimeLine, SelfTime> positions)
    {
        double totalProgress = 1.0;
        foreach (var (timeLine, localRawRel) in positions)
        {
            var localDurationUntrimmedInRootRaw = timeLineGroup.GetRootTime(timeLine.Duration, timeLine, Clamp.Trimmed, Clamp.Trimmed);

            var rootRaw = timeLineGroup.GetRootTime(localRawRel, timeLine, Clamp.Untrimmed, Clamp.Untrimmed);

            double childProgress;
            if (rootRaw.Time >= localDurationUntrimmedInRootRaw.Time)
            {
                childProgress = 1; 
            }
            else
            {
                var absTimeInTrimmedRoot = rootRaw - timeLineGroup.CalculateGroupStart(Clamp.Trimmed);
                
                childProgress = absTimeInTrimmedRoot.Time.TotalSeconds / timeLineGroup.CalcTrimmedDuration().TotalSeconds;
            }
            
            totalProgress = Math.Min(childProgress, totalProgress).Clamp(0, 1);
        }

        return totalProgress;
        
    }
    
    /// <summary>
    /// Follows parent links from the found node up to the starting group, then reverses so the path
    /// runs top-down; every node on the way must be in parentDict, which holds when it came from
    /// the same breadth-first search.
    /// </summary>
    private static IEnumerable<ITimeLine> GetPathByBacktracking(
        ITimeLineGroup timeLineGroup,
        ITimeLine currentNode,
        Dictionary<ITimeLine, ITimeLineGroup> parentDict)
    {
        var queue = new Queue<ITimeLine>();
        
        var parent = currentNode;
        queue.Enqueue(currentNode);
        while (parent != timeLineGroup)
        {
            parent = parentDict[parent];
            queue.Enqueue(parent);
        }
        return queue.Reverse();
    }
    /// <summary>
    /// Untrimmed and None both start at zero; Trimmed starts after TrimStartAmount; any other Clamp
    /// value throws.
    /// </summary>
    public static TimeSpan CalculateStart(this ITimeLine timeLine, Clamp clamp = Clamp.Trimmed) => 
        clamp switch
        {
            Clamp.None or Clamp.Untrimmed => TimeSpan.Zero,
            Clamp.Trimmed => timeLine.TrimStartAmount,
            _ => throw new ArgumentOutOfRangeException(nameof(clamp)),
        };

    /// <summary>
    /// Mirrors CalculateStart: the end is Duration, or Duration minus TrimEndAmount when trimmed.
    /// </summary>
    public static TimeSpan CalculateEnd(this ITimeLine timeLine, Clamp clamp = Clamp.Trimmed) => 
        clamp switch
        {
            Clamp.None or Clamp.Untrimmed => timeLine.Duration,
            Clamp.Trimmed => timeLine.Duration - timeLine.TrimEndAmount,
            _ => throw new ArgumentOutOfRangeException(nameof(clamp)),
        };
    
    /// <summary>
    /// Earliest child start in group time, offset plus the child's own start, with no group
    /// clamping; an empty group gives zero. Offsets 2s and 0s with start trims 1s and 4s give
    /// starts 3s and 4s, so 3s.
    /// </summary>
    public static TimeSpan CalculateGroupStart(this ITimeLineGroup group, Clamp clamp = Clamp.Trimmed)
    {
        var firstItems = group.Children.ToList();
        if (firstItems.Count == 0)
            return TimeSpan.Zero;

        var min = firstItems
            .ToDictionary(k => k, group.GetTimeLineOffset)
            .MinBy(pair => pair.Key.CalculateStart(pair.Value, clamp));

        return min.Key.CalculateStart(min.Value, clamp);
    }

    private static TimeSpan CalculateStart(this ITimeLine timeLine, TimeSpan offset, Clamp clamp)
    {
        return offset + timeLine.CalculateStart(clamp);
    }
    
    /// <summary>
    /// Unlike the plain offset-plus-start helper, this passes the candidate through the group's
    /// ClampTime with the same Clamp mode, so the overload with out can return a different value
    /// from the one without.
    /// </summary>
    private static TimeSpan CalculateGroupStart(ITimeLineGroup group, ITimeLine timeLine, TimeSpan offset, Clamp clamp)
    {
        return group.ClampTime(offset + timeLine.CalculateStart(clamp), clamp).Time;
    }
    
    /// <summary>
    /// Reports through min which child supplies the earliest clamped start; for an empty group min
    /// is null and zero is returned.
    /// </summary>
    public static TimeSpan CalculateGroupStart(this ITimeLineGroup group, out ITimeLine? min, Clamp clamp = Clamp.Trimmed)
    {
        var firstItems = group.Children.ToList();
        if (firstItems.Count == 0)
        {
            min = null;
            return TimeSpan.Zero;
        }

        var m = firstItems
            .ToDictionary(k => k, group.GetTimeLineOffset)
            .MinBy(pair => CalculateGroupStart(group, pair.Key, pair.Value, clamp));

        min = m.Key;
        
        return CalculateGroupStart(group, m.Key, m.Value, clamp);
    }
    
    /// <summary>
    /// Latest child end in group time, offset plus the child's own end; an empty group gives zero.
    /// </summary>
    public static TimeSpan CalculateGroupEnd(this ITimeLineGroup group, Clamp clamp = Clamp.Trimmed)
    {
        var firstItems = group.Children.ToList();
        if (firstItems.Count == 0)
            return TimeSpan.Zero;

        var max = firstItems
            .ToDictionary(k => k, group.GetTimeLineOffset)
            .MaxBy(pair => pair.Key.CalculateEnd(pair.Value, clamp));

        return max.Key.CalculateEnd(max.Value, clamp);
    }

    private static TimeSpan CalculateEnd(this ITimeLine timeLine, TimeSpan offset, Clamp clamp)
    {
        return offset + timeLine.CalculateEnd(clamp);
    }

    /// <summary>
    /// Duration 10s with trims 1s and 2s leaves 7s.
    /// </summary>
    public static TimeSpan CalcTrimmedDuration(this ITimeLine timeLine)
    {
        return timeLine.Duration - timeLine.TrimStartAmount - timeLine.TrimEndAmount;
    }
    
    /// <summary>
    /// Span from the earliest trimmed child start to the latest trimmed child end, minus the
    /// group's own trims: children spanning 1s to 11s with group trims of 0.5s each give 9s.
    /// </summary>
    public static TimeSpan CalcTrimmedDuration(this ITimeLineGroup timeLineGroup)
    {
        var groupStart = timeLineGroup.CalculateGroupStart(Clamp.Trimmed);
        var groupEnd = timeLineGroup.CalculateGroupEnd(Clamp.Trimmed);
        return groupEnd - groupStart - timeLineGroup.TrimStartAmount - timeLineGroup.TrimEndAmount;
    }
}
