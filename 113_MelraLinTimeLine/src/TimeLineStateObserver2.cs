/*
 * Derives, for one timeline nested under a player's root, its local position plus a Start, Pause
 * or Stop callback type. The player's position, state and rate are combined with a cached
 * root-to-timeline path, gated by the enable subject through FreezeBy, mapped by
 * CreateTimeLineState and deduplicated before feeding the State property. While the player runs,
 * the callback type tells whether the root position lies inside the timeline's span, with
 * NotifyBeforeTime scaled by rate as a lead before both its start and its end. Helper methods
 * convert the player's current position between root and local time.
 */
#region

using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities;

#endregion

namespace MelraLin.TimeLine;

public sealed class TimeLineStateObserver2: ITimeLineStateObserver2
{
    public Clamp ClampGlobal { get; set; }
    public Clamp ClampLocal { get; set; }
    public bool Enabled
    {
        get => _enableSubject.Value;
        set => _enableSubject.OnNext(value);
    }

    public TimeSpan NotifyBeforeTime { get; set; }

    /**
   * Signalizes a new state for the given TimeLine instance.
   */
    public IObservableProperty<TimeLineState> State
    {
        get => _state;
    }

    /**
   * The TimeLine that needs to be observed
   */
    public ITimeLine TimeLine { get; }

    private readonly TimeLinePlayer2 _player;
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Starts true; Enabled reads its current value and writes push a new one into the pipeline's
    /// FreezeBy.
    /// </summary>
    private readonly BehaviorSubject<bool> _enableSubject = new(true);
    private bool _isDisposed;
    private readonly SubscribeObservableProperty<TimeLineState> _state;
    /// <summary>
    /// Holds the path from the player's root to the observed timeline as an observable, so path
    /// changes re-run the state calculation.
    /// </summary>
    private readonly TimeLineTreePathCache2 _timeLinePathCache;

    public TimeLineStateObserver2(TimeLinePlayer2 player, ITimeLine timeLine)
    {

        _player = player ?? throw new ArgumentNullException(nameof(player));
        TimeLine = timeLine ?? throw new ArgumentNullException(nameof(timeLine));

        _timeLinePathCache = new TimeLineTreePathCache2(player.Root, TimeLine);


        // Clamp settings and NotifyBeforeTime are read when each value is mapped, so changing them
        // only takes effect on the next emission from position, state, rate or path.
        IObservable<TimeLineState> state = player
                                          .Position
                                          .CombineLatest(player.State, player.Rate, _timeLinePathCache.Path,
                                                         (p, s, r, path) => new { p, s, r, path })
                                          .FreezeBy(_enableSubject)
                                          .Select(v => CreateTimeLineState(v.p, v.s, v.r, v.path, ClampGlobal,
                                                                           ClampLocal))
                                          .DistinctUntilChanged();

        // Until the pipeline emits, State holds the default value: zero position and the enum's
        // default member.
        _state = new SubscribeObservableProperty<TimeLineState>(
            new TimeLineState(),
            state);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The flag is set in finally so a dispose that throws part way is not attempted again.
        try
        {
            _timeLinePathCache.Dispose();
            _cds.Dispose();
            _state.Dispose();
            _enableSubject.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private TimeLineState CreateTimeLineState(TimeSpan timeLineRootPos, TimeLinePlayerState state, double rate,
                                              TimeLineTreePathCache2.TimeLineTreePath timeLineTreePath, Clamp clampGlobal, Clamp clampLocal)
    {
        var path = timeLineTreePath.Path;

        // Without a path there is nothing to map, so the default state is returned.
        if (path is not { Count: > 0 })
            return new TimeLineState();

        // The first path entry's duration marks where the timeline's span ends in root time.
        ITimeLine parent = path[0];

        // E.g. a 500 ms lead at rate 2 becomes 1 s, since the root position moves twice as fast.
        TimeSpan notifyBeforeTimeForRate = TimeSpan.FromTicks((long)(NotifyBeforeTime.Ticks * rate));
        SelfTime selfPos = TimeLineCalculations.CalcPosForNestedTimelineRelativeToSelf(path,
                                                                                      timeLineRootPos
                                                                                      .AsRootTime(),
                                                                                      clampLocal, clampGlobal);

        switch (state)
        {
            case TimeLinePlayerState.Stopped:
                return new TimeLineState(selfPos.Time, TimeLinePlayerStateCallbackType.Stop);
            case TimeLinePlayerState.Paused:
                return new TimeLineState(selfPos.Time, TimeLinePlayerStateCallbackType.Pause);
            case TimeLinePlayerState.Started:
                // Root-time positions of the timeline's local zero and of the first path entry's
                // duration bound the span being tested.
                TimeSpan start = TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(path, TimeSpan.Zero.AsSelfTime(),
                                                                                             clampLocal, clampGlobal).Time;

                TimeSpan done = TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(path, parent.Duration.AsSelfTime(),
                                                                                            clampLocal, clampGlobal).Time;

                // E.g. start 10 s, done 20 s, lead 1 s: root 9.5 s and 15 s give Start, 19.5 s and
                // 20 s give Stop, and 8 s gives Pause.
                bool inStart = timeLineRootPos <= start;
                bool notInStart = timeLineRootPos > start && timeLineRootPos < done - notifyBeforeTimeForRate;
                bool triggerBeforeStart = timeLineRootPos >= start - notifyBeforeTimeForRate;

                // A root position past start and before the lead time of done reports Start; at or
                // before start it reports Start once inside the lead time.
                if (notInStart || (inStart && triggerBeforeStart))
                    return new TimeLineState(selfPos.Time, TimeLinePlayerStateCallbackType.Start);

                bool inDone = timeLineRootPos >= done;
                bool notInDone = timeLineRootPos < done;
                bool triggerBeforeDone = timeLineRootPos >= done - notifyBeforeTimeForRate;

                // Reached at or after the lead time of done, or at or before start outside its
                // lead time; at or past done, or inside the lead time of done, reports Stop.
                if (inDone || (notInDone && triggerBeforeDone))
                    return new TimeLineState(selfPos.Time, TimeLinePlayerStateCallbackType.Stop);

                // Still Started but ahead of the lead time before start, so the timeline is
                // reported as waiting.
                return new TimeLineState(selfPos.Time, TimeLinePlayerStateCallbackType.Pause);
            default:
                throw new ArgumentOutOfRangeException(nameof(state));
        }
    }

    /**
   * Converts the local TimeLine position to global TimeLine position
   */
    public TimeSpan GetGlobalPosition(Clamp clampLocal, Clamp clampGlobal)
    {
        // Reads the cached path's current value; with none it returns zero, otherwise it feeds the
        // player's Position, tagged as self time, to CalcPosForNestedTimelineRelativeToRoot.
        IReadOnlyList<ITimeLine>? path = _timeLinePathCache.Path.Value.Path;

        if (path == null || !path.Any())
            return TimeSpan.Zero;

        return TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(path, _player.Position.Value.AsSelfTime(), clampLocal, clampGlobal).Time;
    }

    /**
   * Converts the global TimeLine position to local TimeLine position
   */
    public TimeSpan GetLocalPosition(Clamp clampLocal, Clamp clampGlobal)
    {
        if (_timeLinePathCache.Path.Value.Path is not { } path || !path.Any())
            return TimeSpan.Zero;

        // The player's Position is tagged as root time and mapped down the path to the timeline's
        // own time.
        return TimeLineCalculations.CalcPosForNestedTimelineRelativeToSelf(path,
                                                                           _player.Position
                                                                                  .Value
                                                                                  .AsRootTime(), clampLocal, clampGlobal).Time;
    }

    /// <summary>
    /// Gives the root-time position of the timeline's local zero, the same start value
    /// CreateTimeLineState tests against.
    /// </summary>
    public TimeSpan GetGlobalStartForTimeLine(Clamp clampLocal, Clamp clampGlobal)
    {
        if (_timeLinePathCache.Path.Value.Path is not { } path || !path.Any())
            return TimeSpan.Zero;

        return TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(path, TimeSpan.Zero.AsSelfTime(), clampLocal, clampGlobal)
                                   .Time;
    }
}
