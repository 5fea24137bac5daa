/*
 * Gathers timestamped samples into a duration-bounded ring buffer and decides a single zero-set
 * outcome through a shared TaskCompletionSource. A caller first calls Initialize or
 * InitializeWithoutInitialZeroLevel, which clears the buffer and starts a timeout, then feeds
 * AddSamples and awaits PerformZeroLevelMeasurementAsync. Once the buffer is long and full enough,
 * no-load mode succeeds at once, while stored-level mode succeeds only if the subclass constraint
 * check passes. Otherwise the timeout reports missing data or a constraint failure. State changes
 * happen under SyncRoot, and results are completed on the scheduler rather than inside the lock.
 * ZeroSetHelper2 separately checks whether a measurement time is still fresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Threading;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Collect.Core.Calibration;
using MotionCatalyst.Logging;
using Nito.Disposables;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.Collect.SensorPlate;

public abstract class ZeroSetHelper<TSample, TZeroValue>
    : IZeroSetHelper<TZeroValue>, IDisposable
    where TSample : ITimeSample
{
    /// <summary>
    /// Protected so subclasses can synchronize with the same lock that guards the buffer, mode and
    /// outcome flags.
    /// </summary>
    protected readonly Lock SyncRoot = new();

    private readonly int _minBufferCountForZeroSet;
    private readonly TimeSpan _minBufferDurationForZeroSet;
    private readonly string _name;
    private readonly ThreadSafeDurationRingQueue<TSample> _ringBuffer;
    private readonly IScheduler _scheduler;
    private readonly TimeSpan _zeroSetRoutineTimeout;
    private readonly TaskCompletionSource<ZeroSetResult<TZeroValue>> _taskResult = new();

    private bool _isDisposed;
    /// <summary>
    /// Never reset, so once any outcome is chosen the helper ignores further samples and timeouts.
    /// </summary>
    private bool _outcomeDecided;
    private IDisposable? _timeoutSchedule;
    private TZeroValue? _storedZeroLevelAtStart;
    private ZeroSetMode _zeroSetMode;

    protected ZeroSetHelper(
        string name,
        int minSampleCount = 100,
        double minDurationSeconds = 3,
        TimeSpan? timeout = null,
        TimeSpan? ringBufferDuration = null,
        IScheduler? scheduler = null)
    {
        if (minSampleCount <= 0)
            throw new ArgumentException("Must be > 0.", nameof(minSampleCount));

        if (minDurationSeconds < 0)
            throw new ArgumentException("Must be >= 0.", nameof(minDurationSeconds));

        // An equal value is allowed; with minDurationSeconds 3, a 2-second timeout throws but 3
        // seconds passes.
        if (timeout.HasValue && timeout.Value.TotalSeconds < minDurationSeconds)
            throw new ArgumentException("Timeout must be larger than minDurationSeconds.");

        _name = name;
        _minBufferCountForZeroSet = minSampleCount;
        _minBufferDurationForZeroSet = TimeSpan.FromSeconds(minDurationSeconds);
        // With the defaults this gives 3 s + 3 s = 6 s before the timeout fires.
        _zeroSetRoutineTimeout = timeout ?? _minBufferDurationForZeroSet + TimeSpan.FromSeconds(3);

        // The buffer keeps one second more than the required span by default, so with a 3-second
        // minimum it holds 4 s, and a full 3-second window fits.
        var rbSize = ringBufferDuration ?? _minBufferDurationForZeroSet + TimeSpan.FromSeconds(1);
        _ringBuffer = new ThreadSafeDurationRingQueue<TSample>(rbSize);

        // Just to prevent immediate timeout in integration tests.
        if (_zeroSetRoutineTimeout == TimeSpan.Zero)
            _zeroSetRoutineTimeout = TimeSpan.FromMilliseconds(1);

        _scheduler = scheduler ?? Scheduler.Default;
    }

    public virtual void Dispose()
    {
        using (SyncRoot.EnterScope())
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            _timeoutSchedule?.Dispose();
            _timeoutSchedule = null;

            _ringBuffer.DequeueAll();

            // A measurement still pending is cancelled, so an awaiting caller gets a cancellation
            // instead of waiting forever.
            if (!IsOutcomeDecided)
                ScheduleOutcome(() => { _taskResult.TrySetCanceled(); });
        }
    }

    public ReadOnlyCollection<TSample> Buffer => _ringBuffer.PeekAll().AsReadOnly();

    /// <summary>
    /// Perform a zero-set, comparing new data to an expected zero.
    /// </summary>
    public void Initialize(TZeroValue storedZeroLevel)
    {
        // Nullable value types are not classes, so this null check applies only to reference
        // types.
        var isClass = typeof(TZeroValue).IsClass;
        if (isClass)
        {
            // If TZeroValue is not a value type then we need to check for nulls.
            // If TZeroValue is a value type any passed in data is not null.
            var value = Equals(storedZeroLevel, default(TZeroValue));
            if (value)
                throw new ArgumentNullException(nameof(storedZeroLevel),
                    "Call MeasureZeroLevelWithoutInitialZeroLevel instead.");
        }


        InitializeZeroLevel(ZeroSetMode.UseStoredZeroLevelToDetermineLoad, storedZeroLevel);
    }


    /// <summary>
    /// Perform a zero-set, without an initial reference zero.
    /// Use this when no internal zero is known (e.g., first-time calibration).
    /// </summary>
    public void InitializeWithoutInitialZeroLevel()
    {
        InitializeZeroLevel(ZeroSetMode.AssumeNoLoad, default);
    }

    public void AddSamples(IReadOnlyList<TSample> batch)
    {
        using (SyncRoot.EnterScope())
        {
            // Samples arriving after disposal or after an outcome are dropped silently.
            if (_isDisposed || IsOutcomeDecided)
                return;

            _ringBuffer.EnqueueRange(batch);
            // An empty batch adds nothing and skips logging but still re-checks sufficiency.
            if (batch.Any())
            {
                var duration = batch[^1].Time - batch[0].Time;

                Log.Collect.Trace(
                    $"{_name}: Count [{batch.Count}], duration [{duration:ss\\.fff} s] last frame [{batch[^1]}]");
            }

            var isSufficient = HasSufficientDataToZeroSet(_ringBuffer);
            if (!isSufficient)
                return;

            var windowData = _ringBuffer.PeekAll();

            if (_zeroSetMode == ZeroSetMode.AssumeNoLoad)
            {
                var newZeroFrame = GetZeroFrame(windowData);
                HandleZeroSetOk(newZeroFrame);
            }
            else if (_zeroSetMode == ZeroSetMode.UseStoredZeroLevelToDetermineLoad)
            {
                // A failed check here does not end the measurement; more samples may still pass,
                // and only the timeout reports the constraint failure.
                var constraintCheckResult = ConstraintCheck(windowData, _storedZeroLevelAtStart);
                if (constraintCheckResult.Success)
                {
                    var newZeroFrame = GetZeroFrame(windowData);
                    HandleZeroSetOk(newZeroFrame);
                }
            }
            else if (_zeroSetMode == ZeroSetMode.Prescribed)
            {
                // Do nothing
            }
            else
            {
                throw new NotImplementedException("ZeroSetMode: " + _zeroSetMode);
            }
        }
    }

    protected virtual void OnMeasureZeroLevel()
    {
    }

    protected abstract ConstraintResult ConstraintCheck(
        IReadOnlyList<TSample> data, TZeroValue? storedZeroLevel);

    protected abstract TZeroValue GetZeroFrame(IReadOnlyList<TSample> data);

    public async Task<ZeroSetResult<TZeroValue>> PerformZeroLevelMeasurementAsync(
        CancellationToken ct = default)
    {
        // Cancelling the token cancels the shared result itself, so any other awaiter of this
        // helper also sees the cancellation; the registration ends when the method returns.
        using var _ =
            ct.Register(() => _taskResult.TrySetCanceled());

        // If the token was already cancelled, Register has run the callback immediately, so the
        // result is cancelled before this throws.
        ct.ThrowIfCancellationRequested();

        OnMeasureZeroLevel();

        Log.Collect.Debug($"{_name}: Starting to measure zero level.");
        // Waiting starts no timer; the timeout was scheduled by the initialize call, so this can
        // be awaited before or after samples arrive.
        var zeroLevel = await _taskResult.Task.ConfigureAwait(false);
        Log.Collect.Info($"{_name}: Completed measure of zero level.");
        Log.Collect.Debug($"{_name}: Zero level: {zeroLevel.ZeroLevel}");
        return zeroLevel;
    }

    protected void EnsureNotDisposed() => ObjectDisposedException.ThrowIf(_isDisposed, this);

    private void HandleConstraintsNotMet(string constraintFailedMessage)
    {
        Log.Collect.Warn($"{_name}: Data failed to meet constraints: [{constraintFailedMessage}]");
        ScheduleOutcome(() =>
        {
            _taskResult.TrySetResult(new ZeroSetResult<TZeroValue>(ZeroSetResultType.FailedLoadDetectedByConstraints, default!));
        });
    }

    private void HandleInsufficientData()
    {
        // Reports, for example, "Count [50 of 100], duration [1200 of 3000 ms]" when both limits
        // were missed.
        Log.Collect.Warn(
            $"{_name}: Not enough data to zero set. Count [{_ringBuffer.Count} of {_minBufferCountForZeroSet}], " +
            $"duration [{(_ringBuffer.Count > 0 ? (_ringBuffer.PeekLast().Time - _ringBuffer.PeekFirst().Time).TotalMilliseconds : 0):0} of {_minBufferDurationForZeroSet.TotalMilliseconds:0} ms].");
        ScheduleOutcome(() => { _taskResult.TrySetResult(new ZeroSetResult<TZeroValue>(ZeroSetResultType.FailedTimedOutWaitingForData, default!)); });
    }

    /// <summary>
    /// The flag covers the gap between scheduling an outcome and the task completing on the
    /// scheduler, when IsCompleted is still false.
    /// </summary>
    private bool IsOutcomeDecided => _outcomeDecided || _taskResult.Task.IsCompleted;

    /// <summary>
    /// Every caller holds SyncRoot; the timeout is cancelled first so it cannot fire after a result
    /// has been chosen.
    /// </summary>
    private void ScheduleOutcome(Action setOutcome)
    {
        CancelPendingTimeout();
        _scheduler.Schedule(setOutcome);
        _outcomeDecided = true;
    }

    private void CancelPendingTimeout()
    {
        _timeoutSchedule?.Dispose();
        _timeoutSchedule = null;
    }

    private void HandleTimeOut()
    {
        using (SyncRoot.EnterScope())
        {
            if (_isDisposed || IsOutcomeDecided)
                return;

            try
            {
                Log.Collect.Warn($"{_name}: Timed out after [{_zeroSetRoutineTimeout.TotalSeconds:0.#} s].");

                // Missing data takes priority and yields FailedTimedOutWaitingForData even if the
                // partial data would fail the constraints.
                if (!HasSufficientDataToZeroSet(_ringBuffer))
                {
                    HandleInsufficientData();
                    return;
                }

                var localBuffer = _ringBuffer.PeekAll();

                var constraintCheckResult = ConstraintCheck(localBuffer, _storedZeroLevelAtStart);
                if (!constraintCheckResult.Success)
                {
                    HandleConstraintsNotMet(constraintCheckResult.Message);
                    return;
                }

                // Sufficient data that passes the constraints should already have produced a
                // result in AddSamples, so reaching this point means the two paths disagreed.
                throw new InvalidOperationException(
                    "Error in logic or concurrency handling. Timed out, but all the data checks are OK. " +
                    "The same checks are run every time data is added, " +
                    "and both timeout and adding data should be synchronized via lock.");
            }
            catch (Exception ex)
            {
                // Any failure in the timeout path, including from ConstraintCheck, faults the
                // result with that exception instead of leaving it pending.
                Log.Collect.Error(ex, $"{_name}: Failure while trying to handle timeout");

                ScheduleOutcome(() =>
                {
                    _taskResult.TrySetException(ex);
                });
            }
        }
    }

    private void HandleZeroSetOk(TZeroValue zeroLevel)
    {
        Log.Collect.Info($"{_name}: Completed zero set.");
        ScheduleOutcome(() => { _taskResult.TrySetResult(new ZeroSetResult<TZeroValue>(ZeroSetResultType.OK, zeroLevel)); });
    }

    /// <summary>
    /// Both limits must hold: with the defaults, 300 samples spanning 2.9 s are not enough, while
    /// 301 samples at 100 Hz spanning 3.0 s are.
    /// </summary>
    private bool HasSufficientDataToZeroSet(ThreadSafeDurationRingQueue<TSample> ringBuffer)
    {
        if (ringBuffer.Count == 0)
            return false;

        return (ringBuffer.PeekLast().Time - ringBuffer.PeekFirst().Time >= _minBufferDurationForZeroSet) &&
               (_ringBuffer.Count >= _minBufferCountForZeroSet);
    }

    private void InitializeZeroLevel(ZeroSetMode zeroSetMode, TZeroValue? storedZeroLevel)
    {
        using (SyncRoot.EnterScope())
        {
            // Unlike AddSamples, initializing a disposed helper throws instead of returning
            // quietly.
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            // Prescribed and any other mode are rejected, so only the two measuring modes can
            // start a timeout.
            if ((zeroSetMode != ZeroSetMode.AssumeNoLoad) &&
                (zeroSetMode != ZeroSetMode.UseStoredZeroLevelToDetermineLoad))
            {
                throw new ArgumentException("Invalid ZeroSetMode: " + zeroSetMode, nameof(zeroSetMode));
            }

            _zeroSetMode = zeroSetMode;
            _storedZeroLevelAtStart = storedZeroLevel;
            // Clearing the buffer keeps samples from before this call out of the new window.
            _ringBuffer.DequeueAll();

            _timeoutSchedule?.Dispose();
            // A repeated initialize replaces the earlier timer, so the timeout counts from the
            // latest call.
            _timeoutSchedule = _scheduler.Schedule(_zeroSetRoutineTimeout, HandleTimeOut);
        }
    }
}

public static class ZeroSetHelper2
{
    /// <summary>
    /// Returns true if the measurement is within the freshness threshold.
    /// </summary>
    public static bool IsZeroLevelFresh(DateTime measured, TimeProvider? timeProvider = null)
    {
        // ToUniversalTime treats an unspecified kind as local time; the comparison is strict, and
        // a measurement time in the future gives a negative age and counts as fresh.
        return ((timeProvider ?? TimeProvider.System).GetUtcNow().UtcDateTime - measured.ToUniversalTime())
               < TelnoRen.Model.Interfaces.Station.CalibrationConstants.FreshnessThreshold;
    }
}
