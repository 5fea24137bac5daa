/*
 * Groups timelines, giving each an offset, and keeps a cached Duration and Resolution derived from
 * its children. Membership and offsets live in an immutable dictionary published through a
 * BehaviorSubject, so Offsets subscribers see each new snapshot, while a parallel
 * ObservableCollection backs the read-only Children view. Add subscribes to each child's
 * DurationChanged and ResolutionChanged, and to ChildrenChanged when the child is itself a group,
 * so changes anywhere below recompute the caches and bubble up as this group's own events. State
 * is guarded by one recursive reader-writer lock, and Add, Remove and the child handlers raise
 * their events after releasing it.
 */
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Collections.Immutable;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;


namespace MelraLin.TimeLine;

public sealed class TimeLineGroup : ITimeLineGroup, IDisposable
{
    /// <summary>
    /// Holds membership and per-child offsets; each change replaces the immutable dictionary with a
    /// new one through OnNext, so a snapshot handed to an Offsets subscriber never changes
    /// afterwards.
    /// </summary>
    private readonly BehaviorSubject<ImmutableDictionary<ITimeLine, TimeSpan>> _timeLinesDict = new(ImmutableDictionary<ITimeLine, TimeSpan>.Empty);
    /// <summary>
    /// Mirrors the dictionary's keys in insertion order for the Children view; Add and Remove
    /// update both together under the write lock.
    /// </summary>
    private readonly ObservableCollection<ITimeLine> _timeLinesList = new();
    
    public IObservable<IReadOnlyDictionary<ITimeLine, TimeSpan>> Offsets { get; }
    public string Name { get; }

    /// <summary>
    /// _duration and _resolution are caches recomputed whenever membership, offsets or a child's
    /// values change; their getters just read them.
    /// </summary>
    private TimeSpan _duration;
    private TimeSpan _resolution;
    private TimeSpan _trimEndAmount;
    private TimeSpan _trimStartAmount;
    private bool _isDisposed;
    /// <summary>
    /// Recursion is needed because the TrimEndAmount setter reads Duration, and
    /// RemoveLeadingDeadTime calls GetTimeLineOffset through CalculateGroupStart, while already
    /// holding the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new (LockRecursionPolicy.SupportsRecursion);

    public TimeLineGroup(string name = "")
    {
        Name = name;
        // Children wraps the live list, so it reflects later Add and Remove calls without being
        // replaced.
        Children = new(_timeLinesList);
        Offsets = _timeLinesDict;
    }

    public ReadOnlyObservableCollection<ITimeLine> Children { get; }
    public event Action<ITimeLine>? ChildrenChanged;

    public TimeSpan TrimEndAmount
    {
        get
        {
            using var _ = _lock.ReadLock();
            return _trimEndAmount;
        }

        set
        {
            using( _ = _lock.WriteLock() )
            {
                if(_trimEndAmount != value)
                {
                    _trimEndAmount = value;
                    // The event carries Duration, which CalcDuration computes without trims; trims
                    // are applied by extension helpers such as CalcTrimmedDuration.
                    DurationChanged?.Invoke(this, Duration);
                }
            }
        }
    }


    public TimeSpan Resolution
    {
        get
        {
            using var _ = _lock.ReadLock();
            return _resolution;
        }
    }
    public event Action<ITimeLine, TimeSpan>? ResolutionChanged;
    public event Action<ITimeLine, TimeSpan>? DurationChanged;
    
    public TimeSpan Duration
    {
        get
        {
            using var _ = _lock.ReadLock();
            return _duration;
        }
    }
    
    public TimeSpan TrimStartAmount
    {
        get
        {
            using var _ = _lock.ReadLock();
            return _trimStartAmount;
        }
        set
        {
            using( _ = _lock.WriteLock() )
            {
                if(_trimStartAmount != value)
                {
                    _trimStartAmount = value;
                }
            }

            DurationChanged?.Invoke(this, Duration);
        }
    }


    /// <summary>
    /// Throws on a duplicate, stores the child with a zero offset, subscribes to its events and
    /// recomputes both caches. The new values are copied into locals under the lock so the events
    /// raised afterwards report the values this call computed.
    /// </summary>
    public void Add(ITimeLine timeLine)
    {
        TimeSpan duration;
        TimeSpan resolution;
        using (_lock.WriteLock())
        {
            var timeLinesDict = _timeLinesDict.Value;

            if (timeLinesDict.ContainsKey(timeLine))
            {
                throw new ArgumentException("Already have this timeline", nameof(timeLine));
            }
            
            _timeLinesDict.OnNext(timeLinesDict.Add(timeLine, TimeSpan.Zero));
            _timeLinesList.Add(timeLine);
            timeLine.DurationChanged += UpdateDurationForTimeLine;
            timeLine.ResolutionChanged += UpdateResolutionForTimeLine;
            
            // Listening to a child group's structure changes lets additions deep in the tree
            // propagate upwards through HandleChildrenChanged.
            if (timeLine is ITimeLineGroup childGroup)
                childGroup.ChildrenChanged += HandleChildrenChanged;
            duration = _duration = CalcDuration();
            resolution = _resolution = CalcResolution();
        }
        
        DurationChanged?.Invoke(this, duration);
        ResolutionChanged?.Invoke(this, resolution);
        ChildrenChanged?.Invoke(this);
    }

    /// <summary>
    /// Picks the smallest non-zero child resolution, treating zero as unknown: children at 0, 40 ms
    /// and 20 ms give 20 ms, and with no non-zero child the MaxValue seed is turned back into zero.
    /// </summary>
    private TimeSpan CalcResolution()
    {
        var resolution = _timeLinesDict.Value.Aggregate(TimeSpan.MaxValue, (current, timeLine) => timeLine.Key.Resolution == TimeSpan.Zero? current : current.Min(timeLine.Key.Resolution));
        if (resolution == TimeSpan.MaxValue)
        {
            resolution = TimeSpan.Zero;
        }

        return resolution;
    }
    
    /// <summary>
    /// Arguments are ignored; the resolution is recomputed from all children, since the changed
    /// child may have been the minimum.
    /// </summary>
    private void UpdateResolutionForTimeLine(ITimeLine arg1, TimeSpan arg2)
    {
        using (_lock.WriteLock())
        {
            _resolution = CalcResolution();
        }
        
        ResolutionChanged?.Invoke(this, _resolution);
    }
    
    public void Remove(ITimeLine timeLine)
    {
        TimeSpan duration;
        TimeSpan resolution;
        using (_lock.WriteLock())
        {
            var timeLinesDict = _timeLinesDict.Value;

            if (!timeLinesDict.ContainsKey(timeLine))
            {
                throw new ArgumentException("Unknown timeline", nameof(timeLine));
            }

            // Unsubscribing before removal stops the child's later events from reaching this
            // group.
            Unsubscribe(timeLine);
            _timeLinesDict.OnNext(timeLinesDict.Remove(timeLine));
            _timeLinesList.Remove(timeLine);
            duration = _duration = CalcDuration();
            resolution = _resolution = CalcResolution();
        }
        
        DurationChanged?.Invoke(this, duration);
        ResolutionChanged?.Invoke(this, resolution);
        ChildrenChanged?.Invoke(this);
    }

    private void Unsubscribe(ITimeLine timeLine)
    {
        timeLine.DurationChanged -= UpdateDurationForTimeLine;
        timeLine.ResolutionChanged -= UpdateResolutionForTimeLine;
        if (timeLine is ITimeLineGroup childGroup)
            childGroup.ChildrenChanged -= HandleChildrenChanged;
    }

    public void SetTimeLineOffset(ITimeLine vt, TimeSpan offset)
    {
        TimeSpan duration;
        // An upgradable read lock checks membership first, then upgrades to write for the update;
        // only the duration is recomputed because offsets do not enter CalcResolution.
        using (var _ = _lock.UpgradableReadLock())
        {
            var timeLinesDict = _timeLinesDict.Value;

            if (!timeLinesDict.ContainsKey(vt))
            {
                throw new ArgumentException("Unknown timeline", nameof(vt));
            }

            using(_.WriteLock())
            {
                _timeLinesDict.OnNext(timeLinesDict.SetItem(vt, offset));
                duration = _duration = CalcDuration();
            }
        }
        
        DurationChanged?.Invoke(this, duration);
    }

    public TimeSpan GetTimeLineOffset(ITimeLine vt)
    {
        using var _ = _lock.ReadLock();
        if(_timeLinesDict.Value.TryGetValue(vt, out var offset) is false)
        {
            throw new ArgumentException("Unknown timeline", nameof(vt));
        }

        return offset;
    }

    /// <summary>
    /// Shifts every offset by the earliest child start so that start becomes zero;
    /// removeTrimAtStart chooses whether each child's TrimStartAmount counts toward that start. For
    /// example, if the earliest start is 3s, offsets 3s and 5s become 0s and 2s.
    /// </summary>
    public void RemoveLeadingDeadTime(bool removeTrimAtStart)
    {
        TimeSpan duration;
        using (_lock.WriteLock())
        {
            var min = this.CalculateGroupStart(out _, removeTrimAtStart? Clamp.Trimmed : Clamp.Untrimmed);

            var dict = _timeLinesDict.Value;

            foreach (var kvp in dict.ToList())
            {
                var newOffset = kvp.Value - min;
                dict = dict.SetItem(kvp.Key, newOffset);
            }
            _timeLinesDict.OnNext(dict);
            duration = _duration = CalcDuration();
        }
        DurationChanged?.Invoke(this, duration);
    }

    public override string ToString()
    {
        return Name;
    }

    private TimeSpan CalcActualDuration()
    {
        var actualDuration = _timeLinesDict.Value
            .Aggregate(TimeSpan.MinValue, (current, timeLine) => current.Max(timeLine.Key.Duration + timeLine.Value));
        if (actualDuration < TimeSpan.Zero)
        {
            actualDuration = TimeSpan.Zero;
        }

        return actualDuration;
    }
    
    private void UpdateDurationForTimeLine(ITimeLine source, TimeSpan newDurationForSourcee)
    {
        TimeSpan duration;
        using (_lock.WriteLock())
        {
             duration = _duration = CalcDuration();
        }
        DurationChanged?.Invoke(this, duration);
    }

    /// <summary>
    /// Takes the latest end among children, child Duration plus offset: durations 10s and 4s at
    /// offsets 0s and 8s give 12s. The MinValue seed stands for no children, and any negative
    /// result, such as a 3s child at offset -5s, is raised to zero.
    /// </summary>
    private TimeSpan CalcDuration()
    {
        var duration = _timeLinesDict.Value
            .Aggregate(TimeSpan.MinValue, (current, timeLine) => current.Max(timeLine.Key.Duration + timeLine.Value));

        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        return duration;
    }

    /// <summary>
    /// Re-raises ChildrenChanged with this group as sender, so a structural change anywhere below
    /// reaches every ancestor; the duration is recomputed first from the children's current values.
    /// </summary>
    private void HandleChildrenChanged(ITimeLine obj)
    {
        TimeSpan duration;
        using (_lock.WriteLock())
        {
             duration = _duration = CalcDuration();
        }
        
        DurationChanged?.Invoke(this, duration);
        ChildrenChanged?.Invoke(this);
    }
    
    public void Dispose()
    {
        // A second call is a no-op; child event handlers are unsubscribed on disposal.
        if(_isDisposed)
            return;

        // Each child is unsubscribed so its events no longer hold delegates pointing at this
        // group; the flag is set in finally so a failure part-way is not retried.
        try
        {
            foreach (var timeLine in _timeLinesDict.Value.Keys)
            {
                Unsubscribe(timeLine);
            }
            _timeLinesDict.Dispose();
            _lock.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
