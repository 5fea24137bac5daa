using System;
using System.Threading;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Detects a Media Foundation encode that has stopped making progress.
///
/// A wedged encode cannot be freed in process. The only recovery is from the
/// outside: notice the silence, cancel the token, and carry on.
///
/// Three numbers, because a stall at the front of the line and a stall in the middle
/// of the pass are different adversaries:
///
/// - the time the pass may wait before it reaches the front of the queue;
/// - the time the encoder may take to get from the front of the queue to its first frame;
/// - the time allowed between two encoded frames once the encode is in its steady state.
/// </summary>
/// <remarks>Thread safe. <see cref="TimeProvider.CreateTimer(TimerCallback, object?, TimeSpan, TimeSpan)"/>
/// timers invoke their callback concurrently, so a stale timer or a <see cref="FrameEncoded"/>
/// call can race the callback and reset the deadline.</remarks>
internal sealed class EncodeStallWatchdog : IDisposable
{
    /// <summary>
    /// Where the encode is, coarsely - enough to say something useful in the trip
    /// message without instrumenting the codec internals.
    /// </summary>
    internal enum Stage
    {
        /// <summary>Constructed and waiting its turn in the queue.</summary>
        Waiting,

        /// <summary>At the front: codec instantiation, file open, first frame.</summary>
        Started,

        /// <summary>Frames are flowing; the encode is in its steady state.</summary>
        Encoding
    }

    private readonly TimeProvider _clock;
    private readonly ITimer _timer;

    /// <summary>
    /// Owned by this watchdog and disposed in Dispose. A token taken from it beforehand can still
    /// be observed by callers.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();
    private readonly Lock _syncRoot = new();
    private readonly TimeSpan _queueTimeout;
    private readonly TimeSpan _firstFrameTimeout;
    private readonly TimeSpan _stallTimeout;
    private readonly Func<string?>? _describeAtTrip;

    private long _deadline;          // TimeProvider timestamp the timer should fire at
    private long _passStart;         // when this pass was built or last sat at the front
    private long? _submitted;        // when the pass was submitted, on this pass
    private long? _started;          // when the pass reached the front of the queue, on this pass
    private long? _tripTimestamp;    // when the encode was judged dead
    private bool _tripped;
    private bool _disposed;

    public EncodeStallWatchdog(
        TimeSpan queueTimeout,
        TimeSpan firstFrameTimeout,
        TimeSpan stallTimeout,
        TimeProvider clock,
        Func<string?>? describeAtTrip = null)
    {
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(queueTimeout, TimeSpan.Zero);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(firstFrameTimeout, TimeSpan.Zero);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(stallTimeout, TimeSpan.Zero);
        ArgumentNullException.ThrowIfNull(clock);

        _clock = clock;
        _queueTimeout = queueTimeout;
        _firstFrameTimeout = firstFrameTimeout;
        _stallTimeout = stallTimeout;
        _describeAtTrip = describeAtTrip;

        using (_syncRoot.EnterScope())
        {
            // Created disarmed, with an infinite due time and no period. BeginPassLocked gives it
            // its first due time, and every later arm is a one-shot Change.
            _timer = _clock.CreateTimer(
                static state => ((EncodeStallWatchdog)state!).OnTimer(),
                this,
                Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);

            // Ticking from construction rather than from PassStarting keeps the
            // watchdog protecting a pass whose caller never asks.
            BeginPassLocked();
        }
    }

    /// <summary>
    /// Cancelled when this encode is declared dead.
    /// </summary>
    public CancellationToken Token => _cancellation.Token;

    /// <summary>True once the encoder has been declared unresponsive.</summary>
    public bool Tripped
    {
        // Read under the lock so a trip decided on the timer thread is seen at once.
        get { using (_syncRoot.EnterScope()) return _tripped; }
    }

    /// <summary>The stage the encoder had reached when it was last heard from.</summary>
    public Stage CurrentStage { get; private set; }

    public TimeSpan QueueTimeout => _queueTimeout;

    public TimeSpan FirstFrameTimeout => _firstFrameTimeout;

    public TimeSpan StallTimeout => _stallTimeout;

    /// <summary>
    /// The watchdog's own reading of the encode at the moment it was declared dead,
    /// or null if it never was or nothing described it.
    /// </summary>
    public string? TripNote { get; private set; }

    /// <summary>
    /// Time from the start of the pass until it was submitted. Null until the pass
    /// has been submitted (<see cref="Submitted"/>).
    /// </summary>
    public TimeSpan? PreparationTime
    {
        get
        {
            using (_syncRoot.EnterScope())
            {
                return _submitted is { } submitted
                    ? _clock.GetElapsedTime(_passStart, submitted)
                    : null;
            }
        }
    }

    /// <summary>
    /// How long the pass waited after submission before reaching the front of the
    /// queue, or null while it has not been submitted.
    /// </summary>
    public TimeSpan? QueueWait
    {
        get
        {
            using (_syncRoot.EnterScope())
            {
                if (_submitted is not { } submitted)
                {
                    return null;
                }

                // Capped at the moment of the trip so the number does not go on
                // growing once the encode has stopped meaning anything.
                var left = _started ?? _tripTimestamp ?? _clock.GetTimestamp();

                // The result is measured from submission to the first of reaching the front, the
                // trip, or now.
                return _clock.GetElapsedTime(submitted, left);
            }
        }
    }

    /// <summary>
    /// A new pass is starting; the queue budget is measured again from now.
    /// </summary>
    public void PassStarting()
    {
        var tripNow = false;

        using (_syncRoot.EnterScope())
        {
            // A trip is final: once tripped, no later call re-arms, restarts or changes the
            // recorded timings.
            if (_tripped || _disposed)
            {
                return;
            }

            // The queue tick may simply not have run - it runs when it runs - so
            // this is judged against the budget directly.
            if (TripIfExpiredLocked(_clock.GetTimestamp()))
            {
                tripNow = true;
            }
            else
            {
                BeginPassLocked();
            }
        }

        // Cancelled only after the lock is released, and only by the call that made the trip
        // decision.
        if (tripNow)
        {
            CancelAfterTrip();
        }
    }

    /// <summary>The pass has been handed to the transcode.</summary>
    public void Submitted()
    {
        using (_syncRoot.EnterScope())
        {
            if (_tripped || _disposed)
            {
                return;
            }

            _submitted = _clock.GetTimestamp();
        }
    }

    /// <summary>
    /// The encode thread is about to instantiate the codecs and open the sink, after
    /// waiting for the pass queue.
    /// </summary>
    /// <returns>
    /// False when the encode has already been declared dead or the watchdog is disposed.
    /// </returns>
    public bool Started()
    {
        var tripNow = false;

        using (_syncRoot.EnterScope())
        {
            if (_tripped || _disposed)
            {
                return false;
            }

            // The queue budget is checked one last time; from here on the
            // first-frame budget applies.
            if (TripIfExpiredLocked(_clock.GetTimestamp()))
            {
                tripNow = true;
            }
            else
            {
                // Read again after the check rather than reusing the checked timestamp, so it can
                // be marginally later than the value TripIfExpiredLocked saw.
                _started = _clock.GetTimestamp();
                CurrentStage = Stage.Started;
                // This replaces the queue deadline. From here on, only the first frame can push
                // the deadline back.
                ArmLocked(_firstFrameTimeout);
            }
        }

        if (tripNow)
        {
            CancelAfterTrip();
            // Returning false tells the caller that this very call declared the encode dead, so it
            // should not open the codecs.
            return false;
        }

        return true;
    }

    /// <summary>The encoder has returned a frame.</summary>
    public void FrameEncoded()
    {
        var tripNow = false;

        using (_syncRoot.EnterScope())
        {
            if (_tripped || _disposed)
            {
                return;
            }

            // The stall budget is judged on arrival too. A frame that arrives after the deadline
            // still trips, even if the timer tick has not run yet.
            if (TripIfExpiredLocked(_clock.GetTimestamp()))
            {
                tripNow = true;
            }
            else
            {
                CurrentStage = Stage.Encoding;
                // Each frame moves the deadline a full stall budget past this frame, so the budget
                // limits the gap between frames and not the length of the whole encode.
                ArmLocked(_stallTimeout);
            }
        }

        if (tripNow)
        {
            CancelAfterTrip();
        }
    }

    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set under the lock, so a timer callback or a progress call that takes
            // the lock afterwards returns early. The timer and the source are then disposed
            // outside the lock.
            _disposed = true;
        }

        _timer.Dispose();
        _cancellation.Dispose();
    }

    private void BeginPassLocked()
    {
        // The pass start is the baseline for PreparationTime, and it is re-read on every restart.
        _passStart = _clock.GetTimestamp();
        // Cleared for each pass, so PreparationTime and QueueWait stay null until the new pass is
        // submitted.
        _submitted = null;
        _started = null;
        CurrentStage = Stage.Waiting;
        ArmLocked(_queueTimeout);
    }

    private void ArmLocked(TimeSpan budget)
    {
        // Converts the budget into TimeProvider timestamp units so OnTimer can compare raw
        // timestamps. For example, a 2 s budget at a frequency of 10,000,000 adds 20,000,000 to
        // the current timestamp.
        _deadline = _clock.GetTimestamp() + (long)(budget.TotalSeconds * _clock.TimestampFrequency);

        _timer.Change(dueTime: budget, period: Timeout.InfiniteTimeSpan);
    }

    private void OnTimer()
    {
        var tripNow = false;

        using (_syncRoot.EnterScope())
        {
            if (_tripped || _disposed)
            {
                return;
            }

            var now = _clock.GetTimestamp();

            // A late wake, or an Arm that replaced this tick with a later deadline
            // while it was waiting on the lock: it re-arms for the time left rather
            // than tripping, so a restart is never cut short by its own predecessor.
            if (TripIfExpiredLocked(now))
            {
                tripNow = true;
            }
            else
            {
                // Reached only when now is still before _deadline, so the remaining time is
                // positive. The timer is pointed at the deadline that is actually in force, not at
                // the budget the stale tick was armed with.
                _timer.Change(dueTime: _clock.GetElapsedTime(now, _deadline), period: Timeout.InfiniteTimeSpan);
            }
        }

        if (tripNow)
        {
            CancelAfterTrip();
        }
    }

    /// <returns>True if this call has just declared the encode dead.</returns>
    private bool TripIfExpiredLocked(long now)
    {
        // A timestamp exactly at the deadline already counts as expired.
        if (now < _deadline)
        {
            return false;
        }

        _tripped = true;
        _tripTimestamp = now;

        // The describe callback runs while the lock is held, so every other call on this watchdog
        // waits until it returns.
        TripNote = DescribeAtTrip();

        return true;
    }

    /// <summary>
    /// The reading fed to the log line, or a marker when building it failed: the note
    /// is decoration on a recording that is about to be abandoned, and asking the busy
    /// encoders about themselves is never worth raising there.
    /// </summary>
    private string? DescribeAtTrip()
    {
        try
        {
            // With no callback supplied, the note is null.
            return _describeAtTrip?.Invoke();
        }
        catch (Exception ex)
        {
            // Only the exception's type name is kept, so the note stays short whatever the
            // callback threw.
            return $"(describing the busy encodes failed: {ex.GetType().Name})";
        }
    }

    /// <summary>
    /// Called outside the lock so the continuations the cancellation triggers do not
    /// run while ours is held.
    /// </summary>
    private void CancelAfterTrip()
    {
        try
        {
            _cancellation.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // Dispose raced between the trip decision and this Cancel.
        }
    }
}
