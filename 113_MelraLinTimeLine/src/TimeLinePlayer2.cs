/*
 * Drives playback position over a timeline tree: a Stateless state machine with Stopped, Started
 * and Paused states reacts to Start, Pause, StartOrPause and Stop, and its entry actions start or
 * stop a precision timer. While Started, each timer tick reads a high-precision clock, combines it
 * with the latest duration and rate, computes the next position and publishes it, pausing when a
 * non-looping run passes either end. Every transition is mirrored into the observable State
 * property, and the root's duration and resolution events keep Duration and MinResolution current.
 * One lock guards the clock, tick subscription, timer generation and disposal flag, so entry
 * actions and Dispose see a consistent view.
 */
#region

using Lock = System.Threading.Lock;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Logging;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using Stateless;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

#endregion

namespace MelraLin.TimeLine;

public sealed class TimeLinePlayer2: IDisposable {

    private readonly DisposableGroup      _disposables = new DisposableGroup();
    private readonly ObservableProperty<TimeSpan> _duration = new(TimeSpan.Zero);
    private readonly ILog                 _logger      = LogManager.GetLogger<TimeLinePlayer2>();
    private readonly ObservableProperty<TimeSpan> _position = new(TimeSpan.Zero);
    private readonly StateMachine<TimeLinePlayerState, PlayerTrigger> _stateMachine;
    private readonly ObservableProperty<TimeLinePlayerState> _state = new(TimeLinePlayerState.Stopped);
    /// <summary>
    /// Timer whose ticks drive position updates while Started; its tick stream is cached once in
    /// _timerTickObs, and the timer itself is disposed in Dispose.
    /// </summary>
    private readonly Owned<IPrecisionTimerObs> _timer;
    private readonly IObservable<Unit>    _timerTickObs;

    public ObservableProperty<double> Rate { get; } = new(1);
    /// <summary>
    /// Low-precision clock while idle or Paused, a precise one while Started, and null after a Stop
    /// or after Dispose; HandleStarting always replaces whatever is here.
    /// </summary>
    private IPrecisionClock?              _clock;
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// Volatile because the public methods read it for their early exit without taking the lock.
    /// </summary>
    private volatile bool                 _isDisposed;
    /// <summary>
    /// Parameterised Stop trigger that carries resetPosition through the state machine into
    /// HandleStopping.
    /// </summary>
    private readonly StateMachine<TimeLinePlayerState, PlayerTrigger>.TriggerWithParameters<bool> _stopTrigger;

    /// <summary>
    /// Clock reading of the previous tick; the elapsed time since it, scaled by Rate, is what each
    /// tick adds to the position.
    /// </summary>
    private TimeSpan          _lastTickTime;
    private TrimMode          _mode;
    /// <summary>
    /// Bumped on every entry into Started; the stop paths capture it under the lock so
    /// StopTimerOutsideLock can tell whether a new start happened while the timer was being stopped
    /// outside the lock.
    /// </summary>
    private int               _timerGeneration;
    private IDisposable?      _timerSub;

    public TimeLinePlayer2(ITimeLine rootNode, IPrecisionClockFactory clockFactory, Owned<IPrecisionTimerObs> timer) {
        Root = rootNode ?? throw new ArgumentNullException(nameof(rootNode));
        Root.DurationChanged   += RootOnDurationChanged;
        Root.ResolutionChanged += RootOnResolutionChanged;

        ClockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        // The player starts with a low-precision clock; HandleStarting swaps in a precise one.
        _clock       = ClockFactory.CreateClock(false);
        Rate.Value   = 1;

        _timer = timer ?? throw new ArgumentNullException(nameof(timer));
        _timerTickObs = _timer.Object.TickObs;

        // The machine starts from _state's initial value, Stopped, so no entry action runs at
        // construction.
        _stateMachine = new StateMachine<TimeLinePlayerState, PlayerTrigger>(_state.Value);
        // HandleTransition copies each destination into _state, which is how State observers learn
        // of changes.
        _stateMachine.OnTransitioned(HandleTransition);



        _stopTrigger = _stateMachine.SetTriggerParameters<bool>(PlayerTrigger.Stop);

        StateMachine<TimeLinePlayerState, PlayerTrigger>.StateConfiguration? stopped =
            _stateMachine.Configure(TimeLinePlayerState.Stopped);

        // OnEntryFrom runs HandleStopping only when Stopped is entered through the Stop trigger,
        // passing its bool argument as resetPosition.
        stopped.OnEntryFrom(_stopTrigger, HandleStopping);
        stopped.Permit(PlayerTrigger.Pause,        TimeLinePlayerState.Paused);
        stopped.Permit(PlayerTrigger.Start,        TimeLinePlayerState.Started);
        // StartOrPause toggles: Stopped and Paused go to Started, Started goes to Paused.
        stopped.Permit(PlayerTrigger.StartOrPause, TimeLinePlayerState.Started);
        // Stop while Stopped causes no transition and no HandleStopping; Stop with reset therefore
        // goes through Paused first.
        stopped.Ignore(PlayerTrigger.Stop);

        StateMachine<TimeLinePlayerState, PlayerTrigger>.StateConfiguration? started =
            _stateMachine.Configure(TimeLinePlayerState.Started);

        // Runs on every entry into Started, whether from Stopped or Paused, so each start gets a
        // fresh clock and subscription.
        started.OnEntry(HandleStarting);
        started.Permit(PlayerTrigger.Pause, TimeLinePlayerState.Paused);
        // The destination is always Stopped; the bool is only consumed by HandleStopping.
        started.PermitDynamic(_stopTrigger, (bool _) => TimeLinePlayerState.Stopped);
        started.Permit(PlayerTrigger.StartOrPause, TimeLinePlayerState.Paused);
        started.Ignore(PlayerTrigger.Start);

        StateMachine<TimeLinePlayerState, PlayerTrigger>.StateConfiguration? paused =
            _stateMachine.Configure(TimeLinePlayerState.Paused);

        paused.OnEntry(HandlePausing);
        paused.Permit(PlayerTrigger.Start, TimeLinePlayerState.Started);
        paused.PermitDynamic(_stopTrigger, (bool _) => TimeLinePlayerState.Stopped);
        paused.Permit(PlayerTrigger.StartOrPause, TimeLinePlayerState.Started);
        paused.Ignore(PlayerTrigger.Pause);

        // Loads Duration and MinResolution from the root so they are valid before any root event
        // fires.
        UpdatePropertiesFromTimeLineTree();
    }

    public IPrecisionClockFactory ClockFactory { get; private set; }

    public IObservableProperty<TimeSpan> Duration {
        get => _duration;
    }

    public TrimMode Mode {
        get => _mode;
        set {
            if (value == _mode)
                return;

            // Rejects any value outside the three declared members, such as an integer cast to
            // TrimMode.
            if (value != TrimMode.TrimAll && value != TrimMode.TrimRootOnly &&
                value != TrimMode.NoTrimming)
                throw new ArgumentOutOfRangeException(nameof(value));

            _mode = value;
        }
    }

    public IObservableProperty<TimeSpan> Position {
        get => _position;
    }

    public IObservableProperty<TimeLinePlayerState> State {
        get => _state;
    }

    public bool Loop { get; set; }

    public ITimeLine Root { get; private set; }

    public TimeSpan MinResolution { get; private set; }

    public bool IsDisposed {
        get => _isDisposed;
    }

    internal bool IsLockHeldByCurrentThread => _syncRoot.IsHeldByCurrentThread;

    public void Dispose() {
        if (_isDisposed)
            return;

        // The flag is set and the tick subscription dropped under the lock first, so entry actions
        // and StopTimerOutsideLock that check _isDisposed stop doing work.
        using (_syncRoot.EnterScope()) {
            _isDisposed = true;
            _timerSub?.Dispose();
        }

        // Once the timer is disposed, StopTimer and the restart in StopTimerOutsideLock swallow
        // the ObjectDisposedException it may throw.
        _timer.Dispose();

        using (_syncRoot.EnterScope()) {
            Root.DurationChanged   -= RootOnDurationChanged;
            Root.ResolutionChanged -= RootOnResolutionChanged;

            _clock?.Dispose();
            _clock = null;

            _disposables.Dispose();
            ClockFactory = null;
            _duration.Dispose();
            _position.Dispose();
            _state.Dispose();
            Rate.Dispose();
        }
    }

    /// <summary>
    ///     Pauses playback.
    /// </summary>
    public void Pause() {
        if (_isDisposed)
            return;

        _stateMachine.Fire(PlayerTrigger.Pause);
    }

    /// <summary>
    ///     Moves the current position to the given new position. This does not affect the current state when it is already set
    ///     to
    ///     Started. Otherwise it will be set to Paused and the given position will be assigned.
    /// </summary>
    /// <param name="newPos">Position.</param>
    /// <returns>
    ///     True when someone is listening to this player's state, so that the position can be read back,
    ///     otherwise false.
    /// </returns>
    public bool Seek(TimeSpan newPos) {
        if (_isDisposed)
            return false;

        // Seeking from Stopped moves the player to Paused; from Started or Paused the state is
        // kept.
        if (_state.Value == TimeLinePlayerState.Stopped)
            Pause();

        // Clamped to zero through Duration, e.g. -2 s becomes 0 and 12 s with a 10 s duration
        // becomes 10 s; a zero duration pins every seek to zero.
        _position.OnNext(newPos.Clamp(TimeSpan.Zero, Duration.Value));
        return true;
    }

    /// <summary>
    ///     Starts playback.
    /// </summary>
    public void Start() {
        if (_isDisposed)
            return;

        _stateMachine.Fire(PlayerTrigger.Start);
    }

    /// <summary>
    ///     Starts or pauses playback.
    /// </summary>
    public void StartOrPause() {
        if (_isDisposed)
            return;

        _stateMachine.Fire(PlayerTrigger.StartOrPause);
    }

    /// <summary>
    ///     Step by amount of frames and seek to the new position.
    ///     <para>
    ///         The time span of a frame is derived from the current <see cref="MinResolution" />.
    ///     </para>
    /// </summary>
    /// <param name="frames">Steps.</param>
    /// <returns>
    ///     True when someone is listening to this player's state, so that the position can be read back,
    ///     otherwise false.
    /// </returns>
    public bool Step(int frames) {
        if (_isDisposed)
            return false;

        TimeLinePlayerState? state = _state.Value;

        if (state == TimeLinePlayerState.Stopped)
            return false;

        // Started is paused first so the tick pipeline doesn't overwrite the stepped position.
        if (state == TimeLinePlayerState.Started)
            Pause();

        TimeSpan frame = MinResolution;

        // With no known resolution there is no frame size to step by.
        if (frame == TimeSpan.Zero)
            return false;

        TimeSpan before    = _position.Value;
        // E.g. frames = -3 with a 40 ms resolution gives -120 ms; negative counts step backwards.
        TimeSpan delta     = TimeSpan.FromTicks(frames * frame.Ticks);
        TimeSpan newTarget = before + delta;
        Seek(newTarget);

        // Compares the unclamped target, so a nonzero frame count returns true even when Seek
        // clamped the position back to where it was.
        if (newTarget != before)
            return true;

        return false;
    }

    /// <summary>
    ///     Stops the playback.
    /// </summary>
    /// <param name="resetPosition">When set to true, the position is set to zero.</param>
    public void Stop(bool resetPosition = true) {
        if (_isDisposed)
            return;

        // With reset, Paused is entered first so the tick subscription is gone before the position
        // goes to zero; from Stopped this hops to Paused and back, so the call always ends Stopped.
        if (resetPosition)
            _stateMachine.Fire(PlayerTrigger.Pause);

        // From Started or Paused this reaches HandleStopping with resetPosition; from Stopped it
        // is ignored.
        _stateMachine.Fire(_stopTrigger, resetPosition);
    }

    /// <summary>
    /// Returns a handle that restarts playback when disposed, but only if playback was running at
    /// the call; otherwise an empty handle that does nothing.
    /// </summary>
    public IDisposable TemporaryPause() {
        if (_isDisposed)
            return Disposable.Empty;

        if (_state.Value != TimeLinePlayerState.Started)
            return Disposable.Empty;

        Pause();
        return Disposable.Create(Start);
    }

    public IDisposable TemporaryStop() {
        if (_isDisposed)
            return Disposable.Empty;

        TimeLinePlayerState? state = _state.Value;

        if (state == TimeLinePlayerState.Stopped)
            return Disposable.Empty;

        // The position is captured before Stop, because Stop resets it to zero.
        TimeSpan pos = Position.Value;
        Stop();

        return Disposable.Create(() => {
            // Pause first so the restored position is written in Paused and then, if playback was
            // running, Start resumes from it.
            Pause();
            Seek(pos);

            if (state == TimeLinePlayerState.Started)
                Start();
        });
    }

    /// <summary>
    /// Pure position step: Stopped yields zero, Paused yields the clamped position, and Started
    /// adds the rate-scaled elapsed time. E.g. last tick 1.00 s, now 1.04 s, rate 2 gives 80 ms;
    /// from 9.95 s with a 10 s duration the raw result is 10.03 s, which without Loop is clamped to
    /// 10 s with requiresPause true, and with Loop wraps via MathUtils.Modulo over the duration
    /// ticks. A result of exactly zero is exempt from the range check, so rewinding onto zero never
    /// pauses.
    /// </summary>
    private static (TimeSpan newPos, bool requiresPause) CalculateNextPos(TimeSpan       lastTickTime, TimeSpan now,
                                                                         TimeSpan       position, TimeSpan duration,
                                                                         TimeLinePlayerState state, double rate,
                                                                         bool               loop) {
        switch (state) {
            case TimeLinePlayerState.Stopped:
                return (TimeSpan.Zero, false);
            case TimeLinePlayerState.Paused:
                return (position.Clamp(TimeSpan.Zero, duration), false);
            case TimeLinePlayerState.Started:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state));
        }

        // A negative rate runs backwards; the cast to long truncates fractional ticks.
        TimeSpan offset   = TimeSpan.FromTicks((long)((now.Ticks - lastTickTime.Ticks) * rate));
        TimeSpan raw      = position;
        TimeSpan newDelta = raw + offset;

        if (newDelta != TimeSpan.Zero && (newDelta >= duration || newDelta < TimeSpan.Zero)) {
            if (loop) {
                newDelta = TimeSpan.FromTicks(MathUtils.Modulo(raw.Ticks + offset.Ticks, duration.Ticks));
            } else {
                newDelta = newDelta.Clamp(TimeSpan.Zero, duration);
                return (newDelta, true);
            }
        }

        return (newDelta, false);
    }

    /// <summary>
    /// Drops the tick subscription and captures the generation under the lock, then stops the timer
    /// outside it while keeping a low-precision clock for the Paused state.
    /// </summary>
    private void HandlePausing() {
        int generation;

        using (_syncRoot.EnterScope()) {
            if (_isDisposed)
                return;

            _timerSub?.Dispose();
            generation = _timerGeneration;
        }

        StopTimerOutsideLock(generation, true);
    }

    /// <summary>
    /// If _timerGeneration still matches, no start intervened and the clock is replaced; otherwise
    /// the clock belongs to the newer run and is left alone, and if the player is Started again the
    /// timer stop just issued is undone by restarting the timer.
    /// </summary>
    private void StopTimerOutsideLock(int generation, bool keepLowPrecisionClock) {
        StopTimer();
        var startAgain = false;

        using (_syncRoot.EnterScope()) {
            if (_isDisposed)
                return;

            if (_timerGeneration == generation) {
                _clock?.Dispose();
                // Paused keeps a low-precision clock; Stopped drops it, and HandleStarting creates
                // a precise one on the next start.
                _clock = keepLowPrecisionClock ? ClockFactory.CreateClock(false) : null;
            } else {
                startAgain = _state.Value == TimeLinePlayerState.Started;
            }
        }

        if (startAgain) {
            try {
                _timer.Object.Start();
            } catch (ObjectDisposedException) {
                // ignore
            }
        }
    }

    /// <summary>
    /// ObjectDisposedException is swallowed because Dispose may already have disposed the timer.
    /// </summary>
    private void StopTimer() {
        try {
            _timer.Object.Stop();
        } catch (ObjectDisposedException) {
            // ignore
        }
    }

    private void HandleStarting() {
        using (_syncRoot.EnterScope()) {
            if (_isDisposed)
                return;

            // Create precise clock and start the tick subscription.
            _clock?.Dispose();
            _clock        = ClockFactory.CreateClock(true);
            // Baseline so the first tick measures elapsed time from entering Started, not from an
            // earlier run or a pause.
            _lastTickTime = _clock.GetTimeSpan();
            _timerGeneration++;

            // The timer starts before the subscription exists.
            _timer.Object.Start();

            _timerSub?.Dispose();

            // Each tick samples the current _clock field; CombineLatest also re-emits when
            // Duration or Rate changes, reusing the last tick time, and ticks are dropped while
            // the duration is zero. The player state and position are read when each value is
            // computed, not when the tick arrived.
            _timerSub = _timerTickObs
                       .Select(_ => _clock.GetTimeSpan())
                       .CombineLatest(_duration, Rate, (timerTick, duration, rate)
                                          => (timerTick, duration, rate))
                       .Where(v => v.duration > TimeSpan.Zero)
                       .Select(v => {
                            (TimeSpan newPos, bool requiresPause) =
                                CalculateNextPos(_lastTickTime, v.timerTick, _position.Value, v.duration,
                                                 _state.Value,
                                                 v.rate, Loop);

                            return new TickForState(v.timerTick, newPos, requiresPause);
                        })
                       .SubCatchLog(HandleTickForState);
        }
    }

    private void HandleStopping(bool resetPosition) {
        if (_isDisposed)
            return;

        int generation;

        using (_syncRoot.EnterScope()) {
            if (_isDisposed)
                return;

            // The position is reset under the lock and before the timer stops, and the clock is
            // dropped entirely afterwards.
            if (resetPosition)
                _position.Value = TimeSpan.Zero;

            _timerSub?.Dispose();
            generation = _timerGeneration;
        }

        StopTimerOutsideLock(generation, false);
    }

    private void HandleTickForState(TickForState tick) {
        // Pause is fired before publishing, so the tick subscription is disposed and this tick's
        // clamped end position is the last one written.
        if (tick.Pause)
            Pause();

        // The next tick measures its elapsed time from this reading.
        _lastTickTime = tick.TimeNow;
        _position.OnNext(tick.NewPos);
    }

    private void HandleTransition(StateMachine<TimeLinePlayerState, PlayerTrigger>.Transition transition) {
        // After Dispose, transitions no longer reach State, whose property has been disposed.
        using (_syncRoot.EnterScope()) {
            if (_isDisposed)
                return;

            _logger.DebugFormat("TimeLinePlayer.HandleTransition(): {0} => {1}", transition.Source,
                                transition.Destination);

            _state.Value = transition.Destination;
            _ = transition.Destination;
        }
    }

    private void RootOnDurationChanged(ITimeLine source, TimeSpan duration) {
        // Feeding _duration also re-emits into the tick pipeline's CombineLatest and changes
        // Seek's clamp range.
        _duration.Value = duration;
    }

    /// <summary>
    ///     We should find the smallest resolution
    /// </summary>
    private void RootOnResolutionChanged(ITimeLine timeLine, TimeSpan timeSpan) {
        // Ignores the event's arguments and rescans the tree: for a group, the smallest non-zero
        // resolution among FindAllNodes, e.g. 40 ms, 0 and 20 ms give 20 ms; if every node reports
        // zero, or the root is no group, the root's own resolution is used.
        if (Root is ITimeLineGroup group) {
            IEnumerable<ITimeLine> usedNodes = group
                                              .FindAllNodes()
                                              .Where(a => a.Resolution != TimeSpan.Zero)
                                              .ToList();

            MinResolution = usedNodes.Any() ? usedNodes.Min(a => a.Resolution) : Root.Resolution;
        } else {
            MinResolution = Root.Resolution;
        }
    }

    private void UpdatePropertiesFromTimeLineTree() {
        RootOnDurationChanged(Root, Root.Duration);
        RootOnResolutionChanged(Root, Root.Resolution);
    }

    #region Nested type: PlayerTrigger

    private enum PlayerTrigger {

        Start,
        Stop,
        Pause,
        StartOrPause
    }

    #endregion

    #region Nested type: TickForState

    /// <summary>
    /// Result of one tick: the clock reading that becomes the next baseline, the position to
    /// publish, and whether playback must pause.
    /// </summary>
    private readonly record struct TickForState(TimeSpan TimeNow, TimeSpan NewPos, bool Pause);

    #endregion

    #region Nested type: TrimMode

    public enum TrimMode {

        TrimAll,
        TrimRootOnly,
        NoTrimming
    }

    #endregion
}
