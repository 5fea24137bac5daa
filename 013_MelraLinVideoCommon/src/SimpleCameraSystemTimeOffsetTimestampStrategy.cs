using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Common;

/// <summary>Infers the time of video frames from the camera's
/// timestamps, a clock offset synchronized with the camera, and
/// a tracked drift between the camera's clock and the host's.
/// </summary>
/// <remarks>
/// You should dispose of this object after it is finished.
/// <para>
/// No entity outside the class is privilaged with access to the
/// raw temporal values, as it is quite likely that they cravenly lie.
/// </para>
/// </remarks>
public abstract class SimpleCameraSystemTimeOffsetTimestampStrategy<T> : ITimeStampingStrategy<T>
{
    // How often the drift tracker settles on a fresh estimate of the offset.
    private static readonly TimeSpan ArrivalWindow = TimeSpan.FromMilliseconds(250);

    // A change beyond this size between one settled window and the next is
    // read as a step in frame delivery rather than as clock drift.
    private static readonly TimeSpan ArrivalStepAllowance = TimeSpan.FromMilliseconds(1);

    // How long a step must stand before the baseline moves to follow it.
    private static readonly TimeSpan ArrivalRebaseAfter = TimeSpan.FromSeconds(1);

    // How quickly the drift rate settles onto its last estimate, as a fraction
    // of the remaining gap it closes on each settled window.
    private const double ArrivalBlendWeight = 0.1;

    // How far the drift rate may lean in either direction. The difference
    // between two digital clocks is a few tens of parts per million.
    private const double MaxClockRate = 0.0002; // 200µs per second

    private readonly IPrecisionClock _clock;
    private readonly PrecisionClockSynchronizer _clockSynchronizer;
    private readonly ITimestampContext<T> _timestampContext;
    private readonly BehaviorSubject<bool?> _clockSyncStatusSubject =
        new BehaviorSubject<bool?>(null);

    private readonly Lock _driftLock = new Lock();
    protected abstract TimeSpan ReadTimeStampFromCamera(ITimestampContext<T> timestampContext);
    private TimeSpan _cameraClockOffset;
    private bool _clockIsSynced;
    private bool _isDisposed;
    private ClockSyncQualityReport? _lastSyncQuality;

    // The open window: when it started, the smallest gap between arrival time
    // and camera time seen in it, when that was seen, and the last arrival.
    private TimeSpan? _windowStart;
    private TimeSpan _windowMinimum;
    private TimeSpan _windowMinimumAt;
    private TimeSpan _windowLastArrival;

    // When the last window was closed; a pause does not close a window again
    // that has seen no arrival since.
    private TimeSpan? _lastClosedAt;

    // What the gap looked like at the last window accepted, carried so the
    // next can take its change in the clock difference, rather than the
    // difference itself, as what the camera and the PC have done in between.
    private TimeSpan? _arrivalBaseline;
    private TimeSpan _lastAcceptedDrift;
    private TimeSpan _lastAcceptedAt;

    // How far the difference between the two clocks changes per second, and
    // a step held back until it has stood for ArrivalRebaseAfter.
    private double _driftRate;
    private TimeSpan? _pendingStep;
    private TimeSpan _pendingSince;

    // Added to every frame time. It moves a fraction of the way to each
    // accepted estimate, so that a first reading caught as a frame happened
    // to land does not stand against every window after it.
    private TimeSpan _driftCorrection;

    // The highest frame time emitted, tracked so the drift correction can
    // never make a frame go backwards.
    private TimeSpan? _emittedHighWaterMark;
    private long _clampedFrameCount;
    private long _reportedClampedFrameCount;

    protected SimpleCameraSystemTimeOffsetTimestampStrategy(
      IPrecisionClock clock, ITimestampContext<T> timestampContext)
    {
        ArgumentNullException.ThrowIfNull(clock);
        _timestampContext = timestampContext ?? throw new ArgumentNullException(nameof(timestampContext));
        _clock = clock;
        _clockSynchronizer = new PrecisionClockSynchronizer(clock.GetTimeSpan, () => ReadTimeStampFromCamera(_timestampContext));
    }

    /// <summary>
    /// Whether the last clock-sync run met its target accuracy, or <c>null</c>
    /// if no sync has been attempted yet (i.e. the first capture hasn't
    /// gotten far enough to start the per-capture sync).
    /// </summary>
    public bool? ClockSyncTargetAchieved => _lastSyncQuality?.TargetAchieved;

    /// <summary>
    /// The theoretical accuracy bound (±N seconds) achievable with the
    /// current network conditions, or <c>null</c> if no sync has been
    /// attempted yet.
    /// </summary>
    public double? ClockSyncAccuracyBound => _lastSyncQuality?.TheoreticalBound;

    /// <summary>How far the camera's clock and the host's are thought to have
    /// drifted since before capture began. Zero on a strategy that has not
    /// yet captured.</summary>
    public TimeSpan TrackedClockDrift
    {
        get
        {
            using (_driftLock.EnterScope()) return _driftCorrection;
        }
    }

    public long ClampedFrameCount
    {
        get
        {
            using (_driftLock.EnterScope()) return _clampedFrameCount;
        }
    }

    /// <summary>
    /// Emits whether each camera clock sync met its target; <c>null</c>
    /// until the first sync.
    /// </summary>
    public IObservable<bool?> ClockSyncStatusChanged => _clockSyncStatusSubject.AsObservable();

    public void AfterStartCapture()
    {
    }

    public virtual void BeforeStartCapture()
    {
        // Sync runs before the tracker reset, so frames of the new capture are measured against
        // the fresh offset with a zero drift correction.
        _lastSyncQuality = SynchronizeCameraClockAdaptive();
        _cameraClockOffset = TimeSpan.FromSeconds(_lastSyncQuality.EstimatedOffset);
        _clockIsSynced = true;
        _clockSyncStatusSubject.OnNext(_lastSyncQuality.TargetAchieved);

        ResetDriftTracker();

        Log.Video.Debug(
          $"Camera clock offset is {_cameraClockOffset.Ticks} ticks ({_cameraClockOffset.TotalMilliseconds:F3}ms)");
    }

    public virtual void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _clockSyncStatusSubject.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The returned time is camera time plus the synced offset plus the tracked drift, never at or
    /// below the last time returned. A default clockTime is read from the clock instead.
    /// </summary>
    public TimeSpan GetFrameTime(T cameraTimestamp, TimeSpan clockTime)
    {
        var cameraTime = _timestampContext.ParseCameraTime(cameraTimestamp);
        // A clockTime equal to TimeSpan.Zero is taken as absent, so a true arrival at zero is
        // replaced by a fresh clock reading.
        var arrivalTime = clockTime == default ? _clock.GetTimeSpan() : clockTime;
        
        using (_driftLock.EnterScope())
        {
            var value = cameraTime + _cameraClockOffset + TrackArrival(cameraTime, arrivalTime);

            // Timestamps never run backwards: a corrected time that would go
            // back on or below the last one emitted is nudged just past it.
            if (_emittedHighWaterMark is { } last && value <= last)
            {
                // One tick past the last value keeps times strictly increasing; a burst of such
                // frames spreads one tick apart until the corrected time overtakes them.
                value = last + TimeSpan.FromTicks(1);
                _clampedFrameCount++;
            }

            _emittedHighWaterMark = value;
            return value;
        }
    }

    /// <summary>
    /// The first image after a lost sync is spent on syncing and reported as false; every later
    /// call returns true until the sync flag is cleared.
    /// </summary>
    public bool ImageEvent()
    {
        if (!_clockIsSynced)
        {
            _lastSyncQuality = SynchronizeCameraClockAdaptive();
            _cameraClockOffset = TimeSpan.FromSeconds(_lastSyncQuality.EstimatedOffset);
            _clockIsSynced = true;
            _clockSyncStatusSubject.OnNext(_lastSyncQuality.TargetAchieved);
            return false;
        }

        return true;
    }


    // Called under _driftLock, once per frame.
    private TimeSpan TrackArrival(TimeSpan cameraTime, TimeSpan clockTime)
    {
        var arrivalGap = clockTime - cameraTime;

        if (_windowStart is not { } windowStart)
        {
            StartArrivalWindow(clockTime, arrivalGap);
            return _driftCorrection;
        }

        // A pause of two windows or more closes the open window, if it has
        // seen an arrival since the last close, and starts a fresh one.
        if (clockTime - windowStart >= ArrivalWindow * 2)
        {
            if (_lastClosedAt is not { } lastClosed || _windowLastArrival > lastClosed)
                CloseArrivalWindow(_windowLastArrival);
            StartArrivalWindow(clockTime, arrivalGap);
            return _driftCorrection;
        }

        if (arrivalGap < _windowMinimum)
        {
            _windowMinimum = arrivalGap;
            _windowMinimumAt = clockTime;
        }
        _windowLastArrival = clockTime;

        if (clockTime - windowStart < ArrivalWindow)
            return _driftCorrection;

        CloseArrivalWindow(clockTime);
        // The next window starts a fixed ArrivalWindow later, not at this frame, so window edges
        // do not creep with frame jitter.
        _windowStart = windowStart + ArrivalWindow;
        _windowMinimum = arrivalGap;
        _windowMinimumAt = clockTime;
        
        return _driftCorrection;
    }

    private void StartArrivalWindow(TimeSpan clockTime, TimeSpan arrivalGap)
    {
        _windowStart = clockTime;
        _windowMinimum = arrivalGap;
        _windowMinimumAt = clockTime;
        _windowLastArrival = clockTime;
    }

    // Called under _driftLock, when a window closes.
    private void CloseArrivalWindow(TimeSpan closedAt)
    {
        _lastClosedAt = closedAt;
        var minAt = _windowMinimumAt;
        if (_arrivalBaseline is not { } baseline)
        {
            _arrivalBaseline = _windowMinimum;
            _lastAcceptedDrift = TimeSpan.Zero;
            _lastAcceptedAt = minAt;
            return;
        }

        var driftChange = _windowMinimum - baseline;
        var span = minAt - _lastAcceptedAt;
        var holding = _lastAcceptedDrift +
                      TimeSpan.FromTicks((long)(span.Ticks * _driftRate));
        var step = driftChange - holding;
        var allowance = ArrivalStepAllowance +
                        TimeSpan.FromTicks((long)(span.Ticks * MaxClockRate));

        if (step.Duration() > allowance)
        {
            if (_pendingStep is not { } held)
            {
                _pendingStep = step;
                _pendingSince = closedAt;
                return;
            }

            // The smallest step seen while pending is kept, so one noisy window does not set the
            // rebase size.
            if (step.Duration() < held.Duration()) _pendingStep = held = step;
            if (closedAt - _pendingSince < ArrivalRebaseAfter) return;

            // After a step has stood ArrivalRebaseAfter, the baseline absorbs it and this window
            // is taken as exactly the expected drift, so the step never reaches the correction.
            _arrivalBaseline = baseline + held;
            driftChange = holding;
            Log.Video.Info(
                $"Camera frame delivery moved by {held.TotalMilliseconds:F3}ms; " +
                $"kept the tracked clock drift at {_driftCorrection.TotalMilliseconds:F3}ms");
        }

        _pendingStep = null;

        // Spans under half a window are too short to give a usable rate, and the correction still
        // moves for them.
        if (span >= ArrivalWindow / 2)
        {
            // For example, a 0.02ms change over 0.25s gives 0.00008; with the weight 0.1 the rate
            // moves a tenth of the way from its old value, then is clamped to ±0.0002.
            var rate = (double)(driftChange - _lastAcceptedDrift).Ticks / span.Ticks;
            _driftRate = Math.Clamp(_driftRate + (rate - _driftRate) * ArrivalBlendWeight,
                -MaxClockRate, MaxClockRate);
        }

        _lastAcceptedDrift = driftChange;
        _lastAcceptedAt = minAt;
        // The correction closes a tenth of its remaining gap per window, so a 1ms jump in the
        // estimate adds 0.1ms here.
        _driftCorrection += TimeSpan.FromTicks((long)Math.Round(
            (driftChange - _driftCorrection).Ticks * ArrivalBlendWeight));
        Log.Video.Debug(
            $"Camera clock drift: window {driftChange.TotalMilliseconds:F3}ms, " +
            $"tracked {_driftCorrection.TotalMilliseconds:F3}ms");

        // Reported only when the count has moved since it was last reported.
        if (_clampedFrameCount != _reportedClampedFrameCount)
        {
            Log.Video.Debug(
                $"Camera timestamps clamped forward on {_clampedFrameCount} frames so far this capture");
            _reportedClampedFrameCount = _clampedFrameCount;
        }
    }
    
    /// <summary>
    /// Clears all windows, rate, correction and high-water mark so a new capture starts from zero
    /// drift and may emit times below the last capture's.
    /// </summary>
    private void ResetDriftTracker()
    {
        using (_driftLock.EnterScope())
        {
            if (_clampedFrameCount > 0)
            {
                Log.Video.Debug(
                    $"Camera timestamps were clamped forward on {_clampedFrameCount} frames in the previous capture");
            }
            _windowStart = null;
            _arrivalBaseline = null;
            _lastClosedAt = null;
            _lastAcceptedDrift = TimeSpan.Zero;
            _lastAcceptedAt = TimeSpan.Zero;
            _driftRate = 0;
            _pendingStep = null;
            _driftCorrection = TimeSpan.Zero;
            _emittedHighWaterMark = null;
            _clampedFrameCount = 0;
            _reportedClampedFrameCount = 0;
        }
    }

    /// <summary>
    /// Aims for 0.5ms accuracy with at most 5 samples inside 50ms.
    /// </summary>
    private ClockSyncQualityReport SynchronizeCameraClockAdaptive()
    {
        return _clockSynchronizer.SynchronizeAdaptive(
          targetBound: 0.0005,
          maxSamples: 5,
          timeout: TimeSpan.FromMilliseconds(50));
    }
}
