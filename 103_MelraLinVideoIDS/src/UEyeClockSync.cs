using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.IDS;

/// <summary>
/// Calculates the offset between camera timestamps and host system time.
/// Collects samples during warmup then finalizes when accuracy target is achieved.
///
/// Uses MAD (Median Absolute Deviation) + range filtering for robust outlier rejection.
/// </summary>
/// <param name="warmupSamples">Initial samples to discard (camera settling)</param>
/// <param name="minSamples">Minimum samples before finalization</param>
/// <param name="maxSamples">Maximum samples before forced finalization</param>
/// <param name="targetAccuracyBound">Target accuracy bound in seconds (e.g., 0.001 = ±1ms)</param>
internal sealed class UEyeClockSync(
    IPrecisionClock clock,
    int warmupSamples = 2,
    int minSamples = 10,
    int maxSamples = 50,
    double targetAccuracyBound = 0.001) : IDisposable
{
    /// <summary>
    /// Offsets and accuracy bounds are in host clock units, since each sample is host time minus
    /// camera time.
    /// </summary>
    private readonly IPrecisionClock _clock = clock ?? throw new ArgumentNullException(nameof(clock));
    private readonly List<TimeSpan> _samples = [];
    private readonly Lock _samplesLock = new();
    private readonly int _warmupSamples = warmupSamples >= 0
        ? warmupSamples
        : throw new ArgumentOutOfRangeException(nameof(warmupSamples), warmupSamples, "Must be non-negative");
    private readonly int _minSamples = minSamples >= 1
        ? minSamples
        : throw new ArgumentOutOfRangeException(nameof(minSamples), minSamples, "Must be at least 1");
    private readonly int _maxSamples = maxSamples >= minSamples
        ? maxSamples
        : throw new ArgumentOutOfRangeException(nameof(maxSamples), maxSamples, "Must be >= minSamples");
    private readonly double _targetAccuracyBound = targetAccuracyBound;

    private volatile bool _isDisposed;
    private volatile bool _isInitialized;
    private volatile bool _targetAchieved;
    /// <summary>
    /// Written with Interlocked so a 64-bit read in ToSystemTime never sees a torn value on 32-bit
    /// hosts.
    /// </summary>
    private long _offsetTicks;

    // Diagnostic info
    private double _achievedAccuracyBound;


    /// <summary>
    /// The calculated offset to add to camera timestamps.
    /// Null if not yet calibrated.
    /// </summary>
    public TimeSpan? Offset =>
        _isInitialized ? TimeSpan.FromTicks(Interlocked.Read(ref _offsetTicks)) : null;

    /// <summary>
    /// Whether the target accuracy was achieved during sampling.
    /// </summary>
    public bool TargetAchieved => _targetAchieved;

    /// <summary>
    /// The achieved accuracy bound (±seconds) after synchronization.
    /// </summary>
    public double AchievedAccuracyBound => Volatile.Read(in _achievedAccuracyBound);

    /// <summary>
    /// Adds a sample pairing camera time with current system time.
    /// Returns true if synchronization was finalized (either target achieved or max samples reached).
    /// </summary>
    public bool AddSample(ulong frameCameraTimeTicks)
    {
        // Once finalized, every later call returns true without taking more samples.
        if (_isDisposed || _isInitialized)
            return _isInitialized;

        // A zero camera timestamp is treated as missing and never becomes a sample.
        if (frameCameraTimeTicks == 0)
            return false;

        // Read the host clock before taking the lock so waiting on the lock does not inflate the
        // delta.
        var now = _clock.GetTimeSpan();
        var cameraTime = TimeSpan.FromTicks((long)frameCameraTimeTicks);
        var delta = now - cameraTime;

        using var scope = _samplesLock.EnterScope();
        // Recheck under the lock, since another thread may have finalized after the unlocked
        // check.
        if (_isInitialized)
            return true;

        _samples.Add(delta);

        // Warmup samples stay in the list and are only skipped when computing, so the count
        // includes them. With warmup 2 and min 10, finalization is first tried on the 12th sample.
        var samplesAfterWarmup = _samples.Count - _warmupSamples;
        if (samplesAfterWarmup >= _minSamples)
        {
            var finalized = TryFinalizeSynchronization();
            if (finalized)
                return true;

            // Check if we've hit max samples without achieving target
            if (samplesAfterWarmup >= _maxSamples)
            {
                ForceFinalizeWithWarning();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Converts a camera timestamp to system TimeSpan.
    /// Returns null if synchronization hasn't completed.
    /// </summary>
    public TimeSpan? ToSystemTime(ulong cameraTimeTicks)
    {
        if (!_isInitialized)
            return null;

        // Offset is host minus camera, so adding it maps camera ticks onto the host clock.
        var offsetTicks = Interlocked.Read(ref _offsetTicks);
        return TimeSpan.FromTicks((long)cameraTimeTicks + offsetTicks);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
    }

    /// <summary>
    /// Attempts to finalize synchronization. Returns true if target accuracy achieved.
    /// </summary>
    private bool TryFinalizeSynchronization()
    {
        // Runs under the lock held by AddSample.
        var samples = _samples.Skip(_warmupSamples).ToList();

        if (samples.Count == 0)
            return false;

        // Convert to seconds for MAD calculation
        var sampleSeconds = samples.Select(s => s.TotalSeconds).ToList();

        // Remove outliers using MAD (robust against single outliers that range filtering misses)
        var punRaw = ClockSyncStatistics.RemoveOutliersMAD(sampleSeconds, threshold: 3.0);
        var removedOutliers = sampleSeconds.Count - punRaw.Count;

        if (punRaw.Count == 0)
        {
            // Uses the raw samples so the offset is never computed from an empty list.
            punRaw = sampleSeconds;  // Fall back if MAD removed everything
            removedOutliers = 0;
        }

        // Calculate offset using range midpoint (sidesteps two-clock-domain asymmetry)
        var minSample = punRaw.Min();
        var maxSample = punRaw.Max();
        // Half the spread is the worst error of the midpoint. Samples 2.000 s and 2.004 s give
        // offset 2.002 s and bound ±0.002 s.
        var accuracyBound = (maxSample - minSample) / 2.0;
        var offsetSeconds = (minSample + maxSample) / 2.0;

        // Stored even on failure, so AchievedAccuracyBound shows the latest attempt's spread.
        Volatile.Write(ref _achievedAccuracyBound, accuracyBound);

        // Check if target accuracy achieved
        if (_achievedAccuracyBound <= _targetAccuracyBound)
        {
            var offset = TimeSpan.FromSeconds(offsetSeconds);
            Interlocked.Exchange(ref _offsetTicks, offset.Ticks);
            _targetAchieved = true;
            // Set last so readers that see it initialized also see the offset already written.
            _isInitialized = true;

            Log.Video.Debug($"UEyeClockSync: Target ±{_targetAccuracyBound * 1000:F2}ms achieved with {samples.Count} samples. " +
                             $"Offset={offset.TotalMilliseconds:F3}ms, Bound=±{_achievedAccuracyBound * 1000:F3}ms, " +
                             $"Outliers={removedOutliers}");

            return true;
        }

        // Target not achieved yet, need more samples
        return false;
    }

    /// <summary>
    /// Forces finalization with current samples, logging a warning about accuracy.
    /// </summary>
    private void ForceFinalizeWithWarning()
    {
        // At least minSamples samples exist here, so Min and Max never run on an empty list.
        var samples = _samples.Skip(_warmupSamples).Select(s => s.TotalSeconds).ToList();

        var nonOutliers = ClockSyncStatistics.RemoveOutliersMAD(samples, threshold: 3.0);
        if (nonOutliers.Count == 0)
            nonOutliers = samples;

        var minSample = nonOutliers.Min();
        var maxSample = nonOutliers.Max();
        var accuracyBound = (maxSample - minSample) / 2.0;
        var offsetSeconds = (minSample + maxSample) / 2.0;

        Volatile.Write(ref _achievedAccuracyBound, accuracyBound);

        var offset = TimeSpan.FromSeconds(offsetSeconds);
        Interlocked.Exchange(ref _offsetTicks, offset.Ticks);
        _targetAchieved = false;
        // Set after the offset, as in the normal path, so ToSystemTime never reads a stale offset.
        _isInitialized = true;

        Log.Video.Warn($"UEyeClockSync: Target ±{_targetAccuracyBound * 1000:F2}ms NOT achieved (max samples). " +
                        $"Offset={offset.TotalMilliseconds:F3}ms, Bound=±{_achievedAccuracyBound * 1000:F3}ms. " +
                        $"Camera timestamps may have reduced accuracy.");
    }
}
