/*
 * Estimates how many camera frames were dropped between consecutive timestamps. It divides each
 * gap by the expected frame period and subtracts the one frame that was received. The first
 * observation only sets the baseline. Instances hold per-stream state, so each stream needs its
 * own estimator.
 */
using System;

namespace MelraLin.Collect.Core.Sync;

/// <summary>
/// Observes successive camera timestamps and counts missing frames from timestamp gap size.
/// </summary>
public sealed class FrameTimestampGapEstimator(TimeSpan framePeriod)
{
    /// <summary>
    /// Stored as a double so the division in Observe keeps its fraction before rounding.
    /// </summary>
    private readonly double _framePeriodTicks = ValidateFramePeriod(framePeriod).Ticks;
    private bool _hasObservation;
    private long _lastTimestampTicks;

    public TimeSpan FramePeriod => TimeSpan.FromTicks((long)_framePeriodTicks);

    public long Observe(TimeSpan cameraTimestamp)
    {
        var timestampTicks = cameraTimestamp.Ticks;
        if (!_hasObservation)
        {
            _hasObservation = true;
            _lastTimestampTicks = timestampTicks;
            return 0;
        }

        var deltaTicks = timestampTicks - _lastTimestampTicks;
        _lastTimestampTicks = timestampTicks;
        // A repeated or backward timestamp reports no loss, but it still becomes the new baseline
        // for the next call.
        if (deltaTicks <= 0)
        {
            return 0;
        }

        // With a 10 ms period, a 30 ms gap gives 3, so 2 frames are missing. A 25 ms gap gives
        // 2.5, which rounds to 3, so 2 are missing. A 14 ms gap gives 1.4, which rounds to 1, so
        // none are missing.
        var estimatedGap = (long)Math.Round(deltaTicks / _framePeriodTicks, MidpointRounding.AwayFromZero);
        return Math.Max(0, estimatedGap - 1);
    }

    private static TimeSpan ValidateFramePeriod(TimeSpan framePeriod)
    {
        if (framePeriod <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(framePeriod), framePeriod,
                "Frame period must be positive.");
        }

        return framePeriod;
    }
}
