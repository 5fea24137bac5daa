using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities.Time
{
    using Math = System.Math;

    /// <summary>
    /// Synchronizes two high precision clocks by continuously sampling, averaging, and syncing
    /// them with each other.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The synchronizer repeatedly samples the timestamps of both clocks and uses the results
    /// to estimate the difference in timestamps.
    /// </para>
    /// <para>
    /// An initial warmup phase warms-up the JIT compiler by sampling both clocks a specified
    /// number of times. Avoids having the first sample being more inaccurate than future ones.
    /// </para>
    /// <para>
    /// Synchronization is accomplished by repeatedly [sampling] (https://en.wikipedia.org/wiki/Oversampling)
    /// the latency towards the first clock (called the system clock) and the second
    /// clock (called the camera clock) being observed. Some clocks, such as when getting
    /// current timestamps, are asynchronous and their latency can vary. To combat noise in the
    /// resulting recorded differences, it:
    /// <br /> - checks for samples with negative delays (historically some platforms would return timestamps
    /// that went backwards, that has since been fixed).
    /// <br /> - checks for samples with latencies exceeding <see cref="MaxSampleDelay"/>.
    /// <br /> - lerps (linear interpolation) the current value towards the new difference
    ///  in timestamps. This dampens how quickly the difference changes during resynchronizations.
    /// </para>
    /// <para>
    /// The Synchronize method should be called whenever the difference is not known and whenever
    /// you could temporarily tolerate retrieving instances of the camera clock with no current
    /// synchronization.
    /// </para>
    /// <para>
    /// The Resynchronize method should be called periodically to refine the current
    /// difference value. When a reset is requested or no synchronization has been done yet,
    /// the Synchronize method will be used instead.
    /// </para>
    /// </remarks>
    public sealed class PrecisionClockSynchronizer
    {
        private readonly Func<TimeSpan> _systemClock;
        private readonly Func<TimeSpan> _cameraClock;
        private readonly TimeProvider _timeProvider;

        /// <summary>
        /// Stored as ticks so reads and writes can use Interlocked on a 64-bit value, which avoids
        /// torn reads.
        /// </summary>
        private long _diffTicks;
        /// <summary>
        /// Read under _syncLock in Resynchronize so that the check agrees with the Diff written in
        /// the same lock.
        /// </summary>
        private volatile bool _isInitialized;
        private readonly object _syncLock = new ();
        /// <summary>
        /// Set by SampleNewDiff on the calling thread when no sample could be collected.
        /// </summary>
        [ThreadStatic]
        private static bool t_noSamples;

        /// <summary>
        /// Maximum sample delay (RTT/2) for samples to be included in the diff calculation.
        /// Samples with delays above this threshold are excluded to reduce noise caused by
        /// platform thread scheduling, JIT compilation, or COM callback delays (RC-99xx-SWG).
        /// <para>
        /// <b>Zero Trust Guarantee:</b> Samples exceeding this bound indicate measurement
        /// uncertainty greater than the noise floor, violating the zero trust framework.
        /// </para>
        /// <para>
        /// <b>Platform Considerations:</b>
        /// <br /> - Windows: 5ms default (RC-99xx-SWG), suitable for standard desktop timing
        /// <br /> - macOS: May need adjustment based on CoreMediaIO timing characteristics
        /// <br /> - Standard 4K @ 60fps: Inter-frame period = 16.7ms (well above 5ms RTT)
        /// <br /> - Adjustment: Tune based on empirical measurements or measured noise floor
        /// </para>
        /// </summary>
        public TimeSpan MaxSampleDelay { get; set; } = TimeSpan.FromMilliseconds(5);

        public PrecisionClockSynchronizer(Func<TimeSpan> clockA, Func<TimeSpan> clockB, TimeProvider? timeProvider = null)
        {
            // The first clock is the system clock, which brackets each camera reading; the second
            // is the camera clock.
            _systemClock = clockA ?? throw new ArgumentNullException(nameof(clockA));
            _cameraClock = clockB ?? throw new ArgumentNullException(nameof(clockB));
            _timeProvider = timeProvider ?? TimeProvider.System;
        }

        public TimeSpan Diff
        {
            // Diff is system time minus camera time, so a camera timestamp plus Diff gives system
            // time.
            get => TimeSpan.FromTicks(Interlocked.Read(ref _diffTicks));
            private set => Interlocked.Exchange(ref _diffTicks, value.Ticks);
        }

        /// <summary>
        /// Synchronizes both clocks by repeatedly sampling.
        /// </summary>
        /// <param name="samples">
        /// A positive value representing the number of samples to take.
        /// Note that this value is in addition to the warmup samples.
        /// </param>
        public void Synchronize(int samples = 10)
        {
            if (samples < 1)
                throw new ArgumentOutOfRangeException(nameof(samples), samples, "Must have at least 1 sample");

            // Sampling runs outside the lock, so callers are not blocked while the clocks are
            // polled.
            var diff = SampleNewDiff(_systemClock, _cameraClock, samples, withWarmup: true);
            if (t_noSamples)
                return;

            lock (_syncLock)
            {
                Diff = diff;
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Adaptive synchronization until target bound achieved or timeout.
        /// <para>
        /// <b>Algorithm:</b>
        /// <br /> 1. Collect warmup samples plus the minimum number of samples
        /// <br /> 2. Evaluate statistical quality (ClockSyncStatistics.EvaluateQuality) of the samples
        ///    within MaxSampleDelay, or of all samples if none are within it
        /// <br /> 3. Continue collecting while: (upper_bound &gt; target_bound) AND
        ///    (elapsed &lt; timeout) AND (sample count &lt; max_samples)
        /// <br /> 4. Stop when target achieved OR timeout OR max samples reached
        /// </para>
        /// <para>
        /// <b>Target Bounds (typical values):</b>
        /// <br /> - 0.0005 (±0.5ms): stricter products, default
        /// <br /> - 0.001 (±1ms)
        /// <br /> - 0.002 (±2ms): skill scoring or game mechanics focus
        /// <br /> - 0.005 (±5ms): entertainment focus
        /// </para>
        /// <para>
        /// <b>Timeout Considerations:</b>
        /// <br /> - Real-time pressure: tight timeout (100ms) with fail-safe behavior
        /// <br /> - Batch mode: looser timeout (500ms) allowing full adaptation
        /// <br /> - Platform dependent: consider platform timing characteristics
        /// </para>
        /// </summary>
        /// <param name="targetBound">
        /// Target uncertainty bound in seconds. Default: 0.0005 (±0.5ms).
        /// Lower values = tighter bounds, more samples needed.
        /// </param>
        /// <param name="minSamples">
        /// Minimum samples before checking bounds. Default: 5.
        /// </param>
        /// <param name="maxSamples">
        /// Maximum samples before giving up. Default: 50.
        /// Prevents indefinite looping if bound cannot be achieved.
        /// </param>
        /// <param name="timeout">
        /// Maximum collection duration. Default: 500ms.
        /// </param>
        /// <returns>
        /// <see cref="ClockSyncQualityReport"/> containing final sync state, diagnostics, and
        /// whether target bound was achieved. The diff is always updated (fail-safe behavior),
        /// even if bound not achieved and timeout expires.
        /// </returns>
        public ClockSyncQualityReport SynchronizeAdaptive(
            double targetBound = 0.0005,
            int minSamples = 5,
            int maxSamples = 50,
            TimeSpan? timeout = null)
        {
            // Up to maxSamples regular samples are collected, plus 2 warmup samples that are taken
            // and then discarded.
            if (minSamples < 1)
                throw new ArgumentOutOfRangeException(nameof(minSamples), minSamples, "Must have at least 1 sample");
            if (maxSamples < minSamples)
                throw new ArgumentOutOfRangeException(nameof(maxSamples), maxSamples, "Must be >= minSamples");

            timeout ??= TimeSpan.FromMilliseconds(500);
            var startTimestamp = _timeProvider.GetTimestamp();
            var allSamples = new List<(TimeSpan ts, TimeSpan delay)>();
            // Warmup samples are discarded: the first calls can include JIT cost and distort the
            // estimate.
            var warmupCount = 2; // Standard warmup count
            var targetAchieved = false;

            // Phase 1: Collect warmup and minimum samples
            for (int i = 0; i < warmupCount + minSamples; i++)
            {
                // Skipped samples are not retried, so the warmup slice may include regular samples
                // and fewer than minSamples may remain.
                var sample = CollectSingleSample();
                if (sample.HasValue)
                    allSamples.Add(sample.Value);
            }

            // Filter warmup samples
            var regularSamples = allSamples.Skip(warmupCount).ToList();

            // Phase 2: Adaptive loop
            while (regularSamples.Count < maxSamples &&
                   _timeProvider.GetElapsedTime(startTimestamp) < timeout.Value)
            {
                // Evaluate current quality
                var filteredForEvaluation = regularSamples
                    .Where(s => s.delay <= MaxSampleDelay)
                    .Select(s => (ts: s.ts.TotalSeconds, delay: s.delay.TotalSeconds))
                    .ToList();

                // When every sample exceeds MaxSampleDelay, all samples are used anyway, so an
                // estimate is always produced.
                if (filteredForEvaluation.Count == 0)
                {
                    // Use all samples if no filtered ones available
                    filteredForEvaluation = regularSamples
                        .Select(s => (ts: s.ts.TotalSeconds, delay: s.delay.TotalSeconds))
                        .ToList();
                }

                // Evaluated again on every iteration, so the cost grows with the sample count, up
                // to maxSamples.
                var quality = ClockSyncStatistics.EvaluateQuality(filteredForEvaluation);

                // Check stop conditions
                if (quality.TheoreticalBound <= targetBound)
                {
                    targetAchieved = true;
                    Log.Video.Debug($"SynchronizeAdaptive(): Target bound ±{targetBound * 1000:F3}ms achieved with {regularSamples.Count} samples in {_timeProvider.GetElapsedTime(startTimestamp).TotalMilliseconds:F0}ms. {quality}");
                    break;
                }

                // Add more samples
                var newSample = CollectSingleSample();
                // A failed sample does not raise the count, so repeated failures end the loop only
                // by the timeout.
                if (newSample.HasValue)
                    regularSamples.Add(newSample.Value);
            }

            var elapsed = _timeProvider.GetElapsedTime(startTimestamp);

            // Final evaluation
            var finalFiltered = regularSamples
                .Where(s => s.delay <= MaxSampleDelay)
                .Select(s => (ts: s.ts.TotalSeconds, delay: s.delay.TotalSeconds))
                .ToList();

            // Same fallback as in the loop, used when the loop never ran or stopped on timeout or
            // max samples.
            if (finalFiltered.Count == 0)
            {
                finalFiltered = regularSamples
                    .Select(s => (ts: s.ts.TotalSeconds, delay: s.delay.TotalSeconds))
                    .ToList();
            }

            var finalQuality = ClockSyncStatistics.EvaluateQuality(finalFiltered);
            // Kept true once reached in the loop, even if the final evaluation over the same
            // samples gives a different bound.
            targetAchieved = targetAchieved || finalQuality.TheoreticalBound <= targetBound;

            var finalReport = finalQuality with { TargetBound = targetBound, TargetAchieved = targetAchieved };

            // Update diff (even if bound not achieved - fail-safe)
            var newDiff = TimeSpan.FromSeconds(finalReport.EstimatedOffset);

            // Written even when the target was missed, so Diff always holds the latest best
            // estimate.
            lock (_syncLock)
            {
                Diff = newDiff;
                _isInitialized = true;
            }

            if (!targetAchieved)
            {
                // Elapsed is measured before the final evaluation, so a loop that stopped on the
                // sample cap is reported as max samples.
                var reason = elapsed >= timeout.Value ? "timeout" : "max samples reached";
                Log.Video.Warn($"SynchronizeAdaptive(): Target bound ±{targetBound * 1000:F3}ms NOT achieved ({reason}). " +
                               $"Actual bound: ±{finalReport.TheoreticalBound * 1000:F3}ms. " +
                               $"Samples: {regularSamples.Count}, Time: {elapsed.TotalMilliseconds:F0}ms. " +
                               $"Camera timestamps may have reduced accuracy.");
            }
            else
            {
                Log.Video.Debug($"SynchronizeAdaptive(): Completed with {regularSamples.Count} samples in {elapsed.TotalMilliseconds:F0}ms. {finalReport}");
            }

            return finalReport;
        }

        /// <summary>
        /// Collects a single clock sample.
        /// <para>
        /// Returns null if sample should be skipped (negative delay, exception, etc.).
        /// </para>
        /// </summary>
        /// <returns>
        /// A tuple containing the timestamp and delay, or null if sample collection failed.
        /// </returns>
        private (TimeSpan ts, TimeSpan delay)? CollectSingleSample()
        {
            try
            {
                var beforeSystemClock = _systemClock();
                var cameraClock = _cameraClock();
                var afterSystemClock = _systemClock();

                // Latency is the full bracket around the camera read; it is compared with
                // MaxSampleDelay as-is.
                var latency = afterSystemClock - beforeSystemClock;

                if (latency < TimeSpan.Zero)
                {
                    Log.Video.Trace("CollectSingleSample(): Negative delay, skipping");
                    return null;
                }

                // The camera reading is assumed to fall at the midpoint of the system bracket,
                // e.g. before 100, after 104 ticks gives 102 minus camera.
                var diff = TimeSpan.FromTicks(beforeSystemClock.Ticks + (afterSystemClock.Ticks - beforeSystemClock.Ticks) / 2) - cameraClock;
                return (diff, latency);
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "CollectSingleSample(): Exception, skipping");
                return null;
            }
        }

        /// <summary>
        /// Resynchronizes both clocks by doing a small number of sampling.
        /// </summary>
        /// <param name="samples">
        /// A positive value representing the number of samples to take.
        /// </param>
        /// <param name="lerpFactor">
        /// <paramref name="lerpFactor"/> represents how severely the new value is weighed
        /// against the current one. 0 = no change (don't even bother), 1 = new value is fully
        /// adopted (no smoothing), other values imply different weighting (e.g., 0.25 means the
        /// current value is only partially adjusted closer towards the new one).
        /// </param>
        public void Resynchronize(int samples = 7, double lerpFactor = 0.25, bool reset = false)
        {
            if (samples < 1)
                throw new ArgumentOutOfRangeException(nameof(samples), samples, "Must have at least 1 sample");

            bool isInitialized;
            lock (_syncLock)
            {
                isInitialized = _isInitialized;
            }

            // A reset or a missing first sync takes the full path with warmup and no smoothing.
            if (reset || !isInitialized)
            {
                Synchronize(samples);
                return;
            }

            // Clamped so out-of-range factors cannot overshoot or move Diff away from the new
            // estimate.
            lerpFactor = Math.Clamp(lerpFactor, min: 0.0, max: 1.0);
            // Not under the lock, so a concurrent Synchronize can finish between this sampling and
            // the lerp below.
            var newDiff = SampleNewDiff(_systemClock, _cameraClock, samples, withWarmup: false);

            lock (_syncLock)
            {
                var curDiff = Diff;
                if (curDiff != newDiff)
                {
                    Log.Video.Debug($"Resynchronize(): Clock has drifted {curDiff - newDiff} ({curDiff} {newDiff})");
                }
                // With factor 0.25, current 1000 and new 1400 ticks give 1100; repeated calls
                // converge on the new value.
                Diff = TimeSpan.FromTicks(Lerp(curDiff.Ticks, newDiff.Ticks, lerpFactor));
            }
        }

        private TimeSpan SampleNewDiff(
            Func<TimeSpan> systemClock,
            Func<TimeSpan> cameraClock,
            int samples,
            bool withWarmup)
        {
            // Matches the warmup count used in SynchronizeAdaptive.
            var warmupCount = withWarmup ? 2 : 0;
            t_noSamples = false;
            var timings = new List<(TimeSpan ts, TimeSpan delay)>(samples + warmupCount);

            for (int i = 0; i < warmupCount + samples; i++)
            {
                try
                {
                    var beforeSystemClock = systemClock();
                    var cameraTime = cameraClock();
                    var afterSystemClock = systemClock();

                    var latency = afterSystemClock - beforeSystemClock;

                    // ZERO TRUST: Reject negative delays (clock went backwards - shouldn't happen)
                    if (latency < TimeSpan.Zero)
                    {
                        Log.Video.Trace($"SampleNewDiff(): Negative delay detected (clock went backwards), skipping sample");
                        continue;
                    }

                    var diff = TimeSpan.FromTicks(beforeSystemClock.Ticks + (afterSystemClock.Ticks - beforeSystemClock.Ticks) / 2) - cameraTime;
                    timings.Add((diff, latency));
                }
                catch (Exception ex)
                {
                    Log.Video.Warn(ex, $"SampleNewDiff(): Clock function threw exception, skipping sample");
                    continue;
                }
            }

            // Skip counts collected samples, not loop iterations, so when early ones fail, real
            // samples are dropped as warmup.
            var regularSamples = timings.Skip(warmupCount).ToList();

            // ZERO TRUST: If no samples available, use warmup samples as fallback
            if (regularSamples.Count == 0)
            {
                Log.Video.Warn("SampleNewDiff(): No valid samples collected, attempting fallback to warmup samples");
                // Take and Skip split the same list, so if the skipped portion is also empty, the
                // fallback is empty too.
                regularSamples = timings.Take(warmupCount).ToList();

                if (regularSamples.Count == 0)
                {
                    Log.Video.Warn("SampleNewDiff(): No samples available (warmup or regular), returning current Diff");
                    // Returning the current Diff keeps Resynchronize's lerp a no-op when no
                    // samples succeed.
                    t_noSamples = true;
                    return Diff;
                }
            }

            // ZERO TRUST: Filter samples exceeding MaxSampleDelay to reduce noise
            // Platform timing (thread scheduling, JIT, COM callbacks) causes non-deterministic
            // latency spikes. Filtering improves SNR by excluding high-noise samples.
            var filteredSamples = regularSamples.Where(s => s.delay <= MaxSampleDelay).ToList();

            if (filteredSamples.Count == 0)
            {
                Log.Video.Warn($"SampleNewDiff(): All {regularSamples.Count} samples exceeded MaxSampleDelay ({MaxSampleDelay}), using lowest-delay samples");
                // Falls back to every regular sample, not a lowest-delay subset, despite the log
                // text.
                filteredSamples = regularSamples;
            }

            // Log filtering results for diagnostics
            var filteredOut = regularSamples.Count - filteredSamples.Count;

            // Evaluate statistical quality of filtered samples
            var qualityReport = ClockSyncStatistics.EvaluateQuality(
                filteredSamples.Select(s => (ts: s.ts.TotalSeconds, delay: s.delay.TotalSeconds)).ToList());

            var offset = TimeSpan.FromSeconds(qualityReport.EstimatedOffset);

            Log.Video.Trace($"SampleNewDiff(): {qualityReport}, " +
                           $"FilteredByMaxDelay={filteredOut}, " +
                           $"SubMsQuality={qualityReport.IsSubMillisecondQuality}");

            return offset;
        }

        /// <summary>
        /// Rounds to the nearest tick; amount 0 returns value1 and 1 returns value2.
        /// </summary>
        private static long Lerp(long value1, long value2, double amount) => value1 + (long)Math.Round((value2 - value1) * amount);
    }
}
