namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Tracks consecutive camera-acquisition timeouts so a streaming loop
/// can tell "the device went away" (sustained) from "we just missed a
/// frame" (transient). The returned outcome tells the loop when the
/// threshold is reached and when to warn again while it keeps failing.
///
/// Outcomes (N = stopThreshold, M = warnEveryNTimeouts):
/// - 1 timeout       → first timeout
/// - 2..N-1          → below threshold, periodic warning every M timeouts
/// - N               → threshold exceeded
/// - N+k, k%N=0      → periodic warning while still failing
/// - other N+k       → below threshold
///
/// Recovery is automatic: RecordSuccess zeroes the counter so a transient
/// burst does not leave the loop locked at the threshold.
/// </summary>
internal sealed class ConsecutiveTimeoutTracker
{
    private readonly int _stopThreshold;
    private readonly int _warnEveryNTimeouts;

    public ConsecutiveTimeoutTracker(int stopThreshold, int warnEveryNTimeouts)
    {
        // A zero warning interval would divide by zero in the run-up modulo check.
        if (stopThreshold <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(stopThreshold), stopThreshold, "Must be positive.");
        }
        if (warnEveryNTimeouts <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(warnEveryNTimeouts), warnEveryNTimeouts, "Must be positive.");
        }
        _stopThreshold = stopThreshold;
        _warnEveryNTimeouts = warnEveryNTimeouts;
    }

    /// <summary>
    /// Current count of timeouts since the last successful frame. Zeroed
    /// by <see cref="RecordSuccess"/>.
    /// </summary>
    public int ConsecutiveTimeouts { get; private set; }

    /// <summary>
    /// Frames successfully received since construction. Diagnostic only --
    /// not used by the stop predicate.
    /// </summary>
    public long FramesReceived { get; private set; }

    /// <summary>
    /// Records a timeout. Returns the loop-decision outcome so the call
    /// site can log + branch without recomputing the predicate.
    ///
    /// <para>When <paramref name="returnedAtOnce"/> is set and the count has
    /// reached the threshold, the outcome is <c>StopAcquisition</c>.</para>
    /// </summary>
    public TimeoutOutcome RecordTimeout(bool returnedAtOnce = false)
    {
        ConsecutiveTimeouts++;

        // When the timeout returned at once, reaching the threshold stops acquisition straight
        // away, with no warning outcomes first.
        if (ConsecutiveTimeouts >= _stopThreshold && returnedAtOnce)
        {
            return TimeoutOutcome.StopAcquisition;
        }
        if (ConsecutiveTimeouts == _stopThreshold)
        {
            return TimeoutOutcome.ThresholdExceeded;
        }
        if (ConsecutiveTimeouts > _stopThreshold)
        {
            int deltaFromThreshold = ConsecutiveTimeouts - _stopThreshold;
            // Once past the threshold the period is the stop threshold itself, not the warning
            // interval; with a threshold of 10, timeouts 20 and 30 warn.
            return (deltaFromThreshold % _stopThreshold) == 0
                ? TimeoutOutcome.PeriodicWarning
                : TimeoutOutcome.BelowThreshold;
        }
        // With a stop threshold of 1 this branch is never reached, because the first timeout
        // already equals the threshold.
        if (ConsecutiveTimeouts == 1)
        {
            return TimeoutOutcome.FirstTimeout;
        }
        // Pre-threshold periodic warning gives operators a sense of how
        // close we are to the threshold in the run-up.
        if ((ConsecutiveTimeouts % _warnEveryNTimeouts) == 0)
        {
            return TimeoutOutcome.PeriodicWarning;
        }
        return TimeoutOutcome.BelowThreshold;
    }

    /// <summary>
    /// Zeros the consecutive-timeout counter and increments the success
    /// tally. Call on every frame the device produced -- a transient
    /// burst of timeouts that recovers should not bleed into the next one.
    /// </summary>
    public void RecordSuccess()
    {
        ConsecutiveTimeouts = 0;
        FramesReceived++;
    }
}
