/*
 * Plays a tree of timelines by advancing a position from a precision clock on each timer tick, and
 * sends each registered observer an update computed along that observer's path through the tree. A
 * Stateless state machine with Stopped, Started and Paused states drives the clock and the timer.
 * Entering Started creates a running clock and subscribes to timer ticks, which feed
 * CalculateNextPos and write the new position. Entering Paused or Stopped tears that subscription
 * down. Position, state, rate and the map of observers to cached paths are combined, so a change
 * in any of them re-runs ProcessTimeLineStates, and root duration and resolution events keep
 * Duration and MinResolution current.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using Stateless;
using MelraLin.Logging;
using MelraLin.Utils;
using MelraLin.Utils.Attributes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Time;

namespace MelraLin.TimeLine
{
    [ObsoleteWarning("Use new TimeLinePlayer2")]
    public class TimeLinePlayer : IDisposable
    {
        /// <summary>
        /// Triggers fed to the state machine; StartOrPause toggles between Started and Paused, and
        /// from Stopped it starts.
        /// </summary>
        private enum PlayerTrigger
        {
            Start,
            Stop,
            Pause,
            StartOrPause
        }

        public enum TrimMode
        {
            TrimAll,
            TrimRootOnly,
            NoTrimming
        }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly ObservableProperty<TimeSpan> _duration = new ObservableProperty<TimeSpan>(TimeSpan.Zero);
        private readonly ILog _logger = LogManager.GetLogger<TimeLinePlayer>();
        private readonly ObservableProperty<TimeSpan> _position = new ObservableProperty<TimeSpan>(TimeSpan.Zero);
        /// <summary>
        /// Built with the initial value of _state (Stopped); HandleTransition copies every
        /// destination state back into _state.
        /// </summary>
        private readonly StateMachine<TimeLinePlayerState, PlayerTrigger> _stateMachine;
        private readonly ObservableProperty<TimeLinePlayerState> _state = new ObservableProperty<TimeLinePlayerState>(TimeLinePlayerState.Stopped);
        private readonly object _syncRoot = new object();
        private readonly SourceList<ITimeLineStateObserver> _timeLineStateObservers = new SourceList<ITimeLineStateObserver>();
        private readonly TimeLineTreePathCache _timeLinePathCache;
        private readonly Owned<IPrecisionTimer> _timer;
        private readonly IObservable<Unit> _timerTickObs;
        /// <summary>
        /// Replaced on every state entry: a running clock in Started, a non-running one in Paused
        /// (and after construction), null in Stopped.
        /// </summary>
        private IPrecisionClock _clock;
        private volatile bool _isDisposed;
        /// <summary>
        /// Clock reading at the previous tick; the next position delta is measured from it, and
        /// HandleStarting resets it so time spent paused is not added.
        /// </summary>
        private TimeSpan _lastTickTime;
        private TrimMode _mode = TrimMode.TrimAll;
        /// <summary>
        /// Tick subscription that exists only while Started; disposing it also detaches the Tick
        /// handler.
        /// </summary>
        private IDisposable _timerSub;

        public TimeLinePlayer(ITimeLine rootNode, IPrecisionClockFactory clockFactory, Owned<IPrecisionTimer> timer)
        {
            // Both root handlers attached here are detached again in Dispose.
            Root = rootNode ?? throw new ArgumentNullException(nameof(rootNode));
            Root.DurationChanged += RootOnDurationChanged;
            Root.ResolutionChanged += RootOnResolutionChanged;

            ClockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
            _clock = ClockFactory.CreateClock(false);

            Rate.Value = 1.0;

            _timer = timer ?? throw new ArgumentNullException(nameof(timer));

            // FromEvent attaches to Tick only while something subscribes, so the handler lives
            // exactly as long as _timerSub.
            _timerTickObs = Observable.FromEvent(h => { _timer.Object.Tick += h; }, h => { _timer.Object.Tick -= h; });

            _timeLinePathCache = new TimeLineTreePathCache(Root, _timeLineStateObservers);

            _stateMachine = new StateMachine<TimeLinePlayerState, PlayerTrigger>(_state.Value);
            _stateMachine.OnTransitioned(HandleTransition);

            // Start always leads to Started, Pause to Paused and Stop to Stopped, while
            // StartOrPause goes Stopped to Started, Started to Paused and Paused to Started. A
            // trigger aimed at the current state is ignored instead of throwing, so for example
            // Pause while Paused does not re-run HandlePausing.
            _stateMachine.Configure(TimeLinePlayerState.Stopped)
                         .OnEntry(HandleStopping)
                         .Permit(PlayerTrigger.Pause, TimeLinePlayerState.Paused)
                         .Permit(PlayerTrigger.Start, TimeLinePlayerState.Started)
                         .Permit(PlayerTrigger.StartOrPause, TimeLinePlayerState.Started)
                         .Ignore(PlayerTrigger.Stop);

            _stateMachine.Configure(TimeLinePlayerState.Started)
                         .OnEntry(HandleStarting)
                         .Permit(PlayerTrigger.Pause, TimeLinePlayerState.Paused)
                         .Permit(PlayerTrigger.Stop, TimeLinePlayerState.Stopped)
                         .Permit(PlayerTrigger.StartOrPause, TimeLinePlayerState.Paused)
                         .Ignore(PlayerTrigger.Start);

            _stateMachine.Configure(TimeLinePlayerState.Paused)
                         .OnEntry(HandlePausing)
                         .Permit(PlayerTrigger.Start, TimeLinePlayerState.Started)
                         .Permit(PlayerTrigger.Stop, TimeLinePlayerState.Stopped)
                         .Permit(PlayerTrigger.StartOrPause, TimeLinePlayerState.Started)
                         .Ignore(PlayerTrigger.Pause);

            // Must follow creation of the path cache, because it calls
            // _timeLinePathCache.Update().
            UpdatePropertiesFromTimeLineTree();

            // Emits the current collection of observers each time the list changes.
            var allStruct = _timeLineStateObservers.Connect().ToCollection();
            // Emits once at once via StartWith and again whenever the root group's children
            // change, so observer paths are looked up again after the tree is restructured; a root
            // that is not a group emits only once.
            var rootStruct =
                Root is ITimeLineGroup group
                    ? Observable.FromEvent<ITimeLine>(h => { group.ChildrenChanged += h; }, h => { group.ChildrenChanged -= h; })
                                .StartWith(group.Children)
                                .Select(v => Unit.Default)
                    : Observable.Return(Unit.Default);

            // Maps each observer to a list snapshot of the cached path for its own TimeLine, or
            // null when the cache has no path.
            var observerThreadSafeKeys = allStruct
                                        .CombineLatest(rootStruct, (a, _) => a)
                                        .Select(x => x.ToDictionary(v => v, v =>
                                                                           {
                                                                               var t = _timeLinePathCache.GetPath(v.TimeLine);
                                                                               return t is null ? null : t.ToList();
                                                                           }))
                                        .DistinctUntilChanged();

            // Once each source has produced a value, any new position, state, rate or path map
            // pushes a fresh update to all observers; the subscription ends with _disposables.
            _disposables.Add(_position.CombineLatest(_state, Rate, observerThreadSafeKeys, (p, s, r, o) => new {p, s, r, o})
                                      .Subscribe(v => { ProcessTimeLineStates(v.p, v.s, v.r, v.o); }));
        }

        /// <summary>
        /// Returns the next position and whether a non-looping playback ran into an end. Stopped
        /// always yields zero, Paused yields the position clamped into [0, duration], and only
        /// Started moves.
        /// </summary>
        private static (TimeSpan, bool) CalculateNextPos(TimeSpan lastTickTime, TimeSpan now, TimeSpan position, TimeSpan duration, TimeLinePlayerState state, double rate, bool loop)
        {
            switch (state)
            {
                case TimeLinePlayerState.Stopped:
                    return (TimeSpan.Zero, false);

                case TimeLinePlayerState.Paused:
                    return (position.Clamp(TimeSpan.Zero, duration), false);

                case TimeLinePlayerState.Started:
                    // Elapsed clock time scaled by rate: 20 ms elapsed at rate 0.5 advances 10 ms,
                    // and a negative rate moves backward.
                    var delta = TimeSpan.FromTicks((long) ((now.Ticks - lastTickTime.Ticks) * rate));

                    var pos = position;
                    pos += delta;

                    // Reaching exactly the duration counts as past the end, and a result of
                    // exactly zero skips the check. Example: duration 10 s, position 9.99 s, delta
                    // 20 ms gives 10.01 s, which without Loop is clamped to 10 s and reported as
                    // hitEnd.
                    if (pos != TimeSpan.Zero && (pos >= duration || pos < TimeSpan.Zero))
                    {
                        if (loop)
                        {
                            // Wraps position plus delta by the duration ticks; the tick stream's
                            // Where filter keeps duration above zero, so the divisor is never
                            // zero.
                            pos = TimeSpan.FromTicks(MathUtils.Modulo(position.Ticks + delta.Ticks, duration.Ticks));
                        }
                        else
                        {
                            pos = pos.Clamp(TimeSpan.Zero, duration);
                            return (pos, true);
                        }
                    }

                    return (pos, false);

                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        /// <summary>
        /// For each observer, maps local zero and the first path element's Duration into root time
        /// as start and end, maps the player position into the observer's local time, and passes
        /// these with state and rate to Process. The observer's own ClampLocal and ClampGlobal
        /// settings apply to each mapping.
        /// </summary>
        private static void ProcessTimeLineStates(TimeSpan position, TimeLinePlayerState state, double rate, Dictionary<ITimeLineStateObserver, List<ITimeLine>> timeLineStateObservers)
        {
            foreach (var kvp in timeLineStateObservers)
            {
                var timeLinePath = kvp.Value;
                if (timeLinePath is null)
                {
                    break;
                }

                if (!timeLinePath.Any())
                {
                    return;
                }

                var observer = kvp.Key;
                var rootNode = timeLinePath.First();

                var globalStart = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, TimeDomain.RelativeToRoot, TimeSpan.Zero.AsSelfTime(), observer.ClampLocal, observer.ClampGlobal).Time;
                var globalEnd = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, TimeDomain.RelativeToRoot, rootNode.Duration.AsSelfTime(), observer.ClampLocal, observer.ClampGlobal).Time;

                // The player position already counts from the root, so it serves directly as the
                // global position.
                var globalPos = position;
                var localPos = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, TimeDomain.RelativeToSelf, globalPos.AsSelfTime(), observer.ClampLocal,
                                                                                       observer.ClampGlobal)
                                                   .Time;

                observer.Process(new TimeLinePlayerUpdate(state, localPos, globalPos, globalStart, globalEnd, rate));
            }
        }

        public IPrecisionClockFactory ClockFactory { get; private set; }
        public IObservableProperty<TimeSpan> Duration => _duration;

        public bool Loop { get; set; }

        public TimeSpan MinResolution { get; private set; }

        public TrimMode Mode
        {
            get => _mode;
            set
            {
                // Setting the current value again is a no-op.
                if (value == _mode) return;

                switch (value)
                {
                    case TrimMode.TrimAll:
                    case TrimMode.TrimRootOnly:
                    case TrimMode.NoTrimming:
                        _mode = value;
                        break;
                    // An enum value outside the three named members, for example one made by
                    // casting an int, is rejected.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
            }
        }

        public IObservableProperty<TimeSpan> Position => _position;

        public ITimeLine Root { get; private set; }

        public IObservableProperty<TimeLinePlayerState> State => _state;

        /// <summary>
        /// Multiplier on elapsed clock time; changing it also re-sends updates to observers through
        /// the combined stream.
        /// </summary>
        public ObservableProperty<double> Rate { get; } = new ObservableProperty<double>(1.0);

        /// <summary>
        /// Registers the observer under the lock, and the returned disposable removes it under the
        /// same lock. Its path is looked up from the observer's own TimeLine property in the
        /// combined stream, and Dispose also disposes every observer still registered.
        /// </summary>
        public IDisposable AddTimeLineStateObserver(ITimeLine timeLine, ITimeLineStateObserver stateObserver)
        {
            lock (_syncRoot)
            {
                CheckDisposed();

                _timeLineStateObservers.Add(stateObserver);

                return Disposable.Create(() =>
                {
                    lock (_syncRoot)
                    {
                        _timeLineStateObservers.Remove(stateObserver);
                    }
                });
            }
        }

        /// <summary>
        /// Tears down the clock and tick subscription first, so no tick writes a position after the
        /// properties are disposed at the end. The flag is set in finally so that a failing
        /// teardown step still leaves later calls as no-ops and CheckDisposed throwing.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                lock (_syncRoot)
                {
                    _clock?.Dispose();
                    _clock = null;
                    _timerSub?.Dispose();
                    _timer.Dispose();
                    _disposables.Dispose();
                    _timeLinePathCache.Dispose();
                    lock (_timeLineStateObservers)
                    {
                        foreach (var stateObserver in _timeLineStateObservers.Items)
                        {
                            stateObserver.Dispose();
                        }

                        _timeLineStateObservers.Clear();
                    }

                    _timeLineStateObservers.Dispose();

                    // Detaches the handlers attached in the constructor so the root no longer
                    // refers to this player.
                    Root.DurationChanged -= RootOnDurationChanged;
                    Root.ResolutionChanged -= RootOnResolutionChanged;
                    ClockFactory = null;

                    _duration.Dispose();
                    _position.Dispose();
                    _state.Dispose();
                    Rate.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        ///     Get the END of a specific timeLine.
        /// </summary>
        public TimeSpan GetEndForTimeLine(ITimeLine timeLine, TimeDomain timeDomain, Clamp clampLocal, Clamp clampGlobal)
        {
            lock (_syncRoot)
            {
                // A missing or empty cached path yields TimeSpan.Zero instead of throwing.
                var timeLinePath = _timeLinePathCache.GetPath(timeLine)?.ToList();

                if ((timeLinePath is null) || !timeLinePath.Any())
                {
                    return TimeSpan.Zero;
                }

                // The end is the first path element's Duration mapped into the requested time
                // domain.
                var end = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, timeDomain, timeLinePath.First().Duration.AsSelfTime(), clampLocal, clampGlobal).Time;

                return end;
            }
        }

        public TimeSpan GetGlobalPosition(ITimeLine timeLine, Clamp clampLocal, Clamp clampGlobal)
        {
            lock (_syncRoot)
            {
                var timeLinePath = _timeLinePathCache.GetPath(timeLine)?.ToList();

                if ((timeLinePath is null) || !timeLinePath.Any())
                {
                    return TimeSpan.Zero;
                }

                // Maps the current player position, taken as root time, through the path with
                // RelativeToRoot and the given clamps.
                var value = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, TimeDomain.RelativeToRoot, _position.Value.AsRootTime(), clampLocal, clampGlobal).Time;

                return value;
            }
        }

        public TimeSpan GetLocalPosition(ITimeLine timeLine, Clamp clampLocal, Clamp clampGlobal)
        {
            lock (_syncRoot)
            {
                var timeLinePath = _timeLinePathCache.GetPath(timeLine)?.ToList();

                if ((timeLinePath is null) || !timeLinePath.Any())
                {
                    return TimeSpan.Zero;
                }

                // Same mapping as GetGlobalPosition, but into the timeline's own time domain.
                var value = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, TimeDomain.RelativeToSelf, _position.Value.AsRootTime(), clampLocal, clampGlobal).Time;

                return value;
            }
        }

        /// <summary>
        ///     Get the START of a specific timeLine.
        /// </summary>
        public TimeSpan GetStartForTimeLine(ITimeLine timeLine, TimeDomain timeDomain, Clamp clampLocal, Clamp clampGlobal)
        {
            lock (_syncRoot)
            {
                var timeLinePath = _timeLinePathCache.GetPath(timeLine)?.ToList();

                if ((timeLinePath is null) || !timeLinePath.Any())
                {
                    return TimeSpan.Zero;
                }

                // The start is local time zero of the timeline mapped into the requested domain.
                var start = TimeLineCalculations.CalculatePositionForNestedTimeline(timeLinePath, timeDomain, TimeSpan.Zero.AsSelfTime(), clampLocal, clampGlobal).Time;

                return start;
            }
        }

        /// <summary>
        /// Leaving Started stops the timer, and from Stopped this enters Paused with a non-running
        /// clock.
        /// </summary>
        public void Pause()
        {
            _stateMachine.Fire(PlayerTrigger.Pause);
        }

        /// <summary>
        /// Leaves Stopped first by pausing, then stores the target clamped into [0, Duration]; with
        /// a 5 s duration, seeking to 7 s stores 5 s. Always returns true.
        /// </summary>
        public bool Seek(TimeSpan newPos)
        {
            if (_state.Value == TimeLinePlayerState.Stopped)
            {
                Pause();
            }

            _position.OnNext(newPos.Clamp(TimeSpan.Zero, Duration.Value));
            return true;
        }

        public void Start()
        {
            _stateMachine.Fire(PlayerTrigger.Start);
        }

        public void StartOrPause()
        {
            _stateMachine.Fire(PlayerTrigger.StartOrPause);
        }

        /// <summary>
        /// Moves by frames times MinResolution. With a 40 ms resolution, frames -3 seeks 120 ms
        /// back, and frames 0 returns false. A running player is paused first, while Stopped or a
        /// zero resolution returns false without moving.
        /// </summary>
        public bool Step(int frames)
        {
            CheckDisposed();
            var state = _state.Value;

            if (state == TimeLinePlayerState.Stopped)
            {
                return false; // Can't step when we are stopped. 
            }

            if (state == TimeLinePlayerState.Started)
            {
                Pause();
            }

            var minResolution = MinResolution;
            if (minResolution == TimeSpan.Zero)
            {
                return false;
            }

            var posVal = _position.Value;
            var newPos = posVal + TimeSpan.FromTicks(frames * minResolution.Ticks);
            Seek(newPos);

            return newPos != posVal;
        }

        /// <summary>
        /// With resetPosition, the player goes through Paused so the timer is stopped before zero
        /// is written, then to Stopped; without it, the position is left as it was.
        /// </summary>
        public void Stop(bool resetPosition = true)
        {
            if (resetPosition)
            {
                _stateMachine.Fire(PlayerTrigger.Pause);
                _position.Value = TimeSpan.Zero;
            }

            _stateMachine.Fire(PlayerTrigger.Stop);
        }

        /// <summary>
        /// Only a running player is paused, and disposing the result starts it again; otherwise an
        /// empty disposable is returned.
        /// </summary>
        public IDisposable TemporaryPause()
        {
            CheckDisposed();

            if (_state.Value != TimeLinePlayerState.Started) return Disposable.Empty;

            Pause();

            return Disposable.Create(Start);
        }

        /// <summary>
        /// Remembers state and position, then stops with a reset. Disposing pauses, seeks back to
        /// the old position and restarts only if the player had been running, so a paused player
        /// comes back paused at the same place.
        /// </summary>
        public IDisposable TemporaryStop()
        {
            CheckDisposed();
            var oldState = _state.Value;
            if (oldState == TimeLinePlayerState.Stopped) return Disposable.Empty;

            var oldPosition = Position.Value;
            Stop();

            return Disposable.Create(() =>
                                     {
                                         Pause();
                                         Seek(oldPosition);
                                         if (oldState == TimeLinePlayerState.Started)
                                         {
                                             Start();
                                         }
                                     });
        }

        private void CheckDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(TimeLinePlayer));
        }

        /// <summary>
        /// Stops tick delivery and the timer, then swaps in a fresh clock created with false.
        /// </summary>
        private void HandlePausing()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                _timerSub?.Dispose();
                _timer.Object.Stop();
                _clock?.Dispose();
                _clock = ClockFactory.CreateClock(false);
            }
        }

        /// <summary>
        /// Freezes the root, which HandleTransition unfreezes on reaching Stopped, and creates a
        /// running clock whose current reading becomes _lastTickTime so the first delta starts at
        /// zero.
        /// </summary>
        private void HandleStarting()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                Root.Freeze();
                _clock?.Dispose();
                _clock = ClockFactory.CreateClock(true);
                _lastTickTime = _clock.GetTimeSpan();
                _timer.Object.Start();

                // Drops any earlier subscription so ticks are never handled twice.
                _timerSub?.Dispose();

                // Each tick reads the clock and joins it with the latest position, duration, state
                // and rate; a change in any of those also re-emits with the most recent clock
                // reading.
                _timerSub = _timerTickObs.Select(_ => _clock.GetTimeSpan())
                                         .CombineLatest(_position, _duration, _state, Rate,
                                                        (t, p, d, s, r) => new {clockGetTimeSpan = t,
                                                                                positionValue = p,
                                                                                durationValue = d,
                                                                                stateValue = s,
                                                                                rateValue = r
                                                                            })
                                         .Where(v => v.durationValue > TimeSpan.Zero)
                                         .Subscribe(v => { HandleTickForState(v.clockGetTimeSpan, v.positionValue, v.durationValue, v.stateValue, v.rateValue, Loop); });
            }
        }

        /// <summary>
        /// Stops ticks and the timer and drops the clock; HandleStarting will create a new one.
        /// </summary>
        private void HandleStopping()
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                _timerSub?.Dispose();
                _timer.Object.Stop();
                _clock?.Dispose();
                _clock = null;
            }
        }

        private void HandleTickForState(TimeSpan timeNow, TimeSpan positionValue, TimeSpan durationValue, TimeLinePlayerState stateValue, double rateValue, bool loop)
        {
            (TimeSpan pos, bool hitEnd) = CalculateNextPos(_lastTickTime, timeNow, positionValue, durationValue, stateValue, rateValue, loop);

            // A non-looping end pauses the player, and the position clamped to the end is still
            // published below.
            if (hitEnd) Pause();

            // Updated before the position is published, so if that publish re-triggers the tick
            // stream with the same clock reading, the computed delta is zero.
            _lastTickTime = timeNow;

            _position.OnNext(pos);
        }

        /// <summary>
        /// Runs after every transition, mirroring the destination into _state for subscribers;
        /// reaching Stopped undoes the Freeze done by HandleStarting.
        /// </summary>
        private void HandleTransition(StateMachine<TimeLinePlayerState, PlayerTrigger>.Transition transition)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                _logger.DebugFormat("TimeLinePlayer.HandleTransition(): {0} => {1}", transition.Source, transition.Destination);
                _state.Value = transition.Destination;
                if (transition.Destination == TimeLinePlayerState.Stopped)
                {
                    Root.Unfreeze();
                }
            }
        }

        private void RootOnDurationChanged(ITimeLine source, TimeSpan duration)
        {
            _duration.Value = duration;
        }

        /// <summary>
        /// Uses the smallest nonzero resolution among the group's nodes, or the root's own
        /// resolution when none is nonzero or the root is not a group; nodes at 40 ms, 20 ms and
        /// zero give 20 ms.
        /// </summary>
        private void RootOnResolutionChanged(ITimeLine timeLine, TimeSpan timeSpan)
        {
            if (Root is ITimeLineGroup group)
            {
                var allNodes = group.FindAllNodes().Where(a => a.Resolution != TimeSpan.Zero).ToList();
                MinResolution = allNodes.Any()
                                    ? allNodes.Min(a => a.Resolution)
                                    : Root.Resolution;
            }
            else
            {
                MinResolution = Root.Resolution;
            }
        }

        /// <summary>
        /// Seeds Duration and MinResolution from the root's current values, because the events only
        /// report later changes.
        /// </summary>
        private void UpdatePropertiesFromTimeLineTree()
        {
            RootOnDurationChanged(Root, Root.Duration);
            RootOnResolutionChanged(Root, Root.Resolution);

            _timeLinePathCache.Update();
        }
    }
}
