using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Per-stream tracker for the 16-bit frame sequence number embedded in each
/// QUIC video frame's <c>VideoFrameHeader</c>.
/// </summary>
/// <remarks>
/// <para>
/// The sender assigns a monotonically-increasing 16-bit counter to every frame
/// it writes (it wraps at 65536). On the receive side we compare each new
/// sequence against the most recent one on that stream and classify the
/// transition:
/// </para>
/// <list type="bullet">
///   <item>delta of exactly 1 — contiguous, no action.</item>
///   <item>delta of 0 — duplicate, logged at Warn level and counted.</item>
///   <item>delta greater than 1 — gap; the number of missed frames
///         (delta - 1) is added to GapFrames. A forward jump across the 16-bit
///         boundary (for example, seq goes from 65530 → 12) is reported the
///         same way and also counted in WrapEvents so we can tell it apart
///         from a real loss burst.</item>
///   <item>small backward delta (within the reorder window) — reordered
///         frame, logged and counted.</item>
/// </list>
/// <para>
/// A backward jump larger than the reorder window is treated as a stream
/// restart: the sender process went away and came back, so the counter
/// resets. We log at Warn level and re-anchor at the new sequence rather
/// than booking a huge phantom gap.
/// </para>
/// <para>
/// Not thread-safe. Callers must serialise observations on the stream
/// (the RX loop typically calls this on the same task that accepted the
/// frame, so that is satisfied by design).
/// </para>
/// </remarks>
public sealed class SequenceGapTracker
{
    /// <summary>
    /// Largest backward jump still treated as a reorder rather than a
    /// restart. 64 is small compared with the 32768 half-space so genuine
    /// wraps pass through unambiguously.
    /// </summary>
    private const int ReorderWindow = 64;

    private readonly string _streamLabel;
    private bool _hasLast;
    /// <summary>
    /// Holds a value only once _hasLast is true.
    /// </summary>
    private ushort _lastSequence;

    private long _totalFrames;
    private long _gapFrames;
    private long _reorderEvents;
    private long _duplicateEvents;
    private long _wrapEvents;
    private long _restartEvents;

    public SequenceGapTracker(string streamLabel)
    {
        _streamLabel = streamLabel;
    }

    public long TotalFrames => _totalFrames;
    public long GapFrames => _gapFrames;
    public long ReorderEvents => _reorderEvents;
    public long DuplicateEvents => _duplicateEvents;
    public long WrapEvents => _wrapEvents;
    public long RestartEvents => _restartEvents;

    /// <summary>Observe one inbound frame sequence number.</summary>
    public void Observe(ushort sequence)
    {
        _totalFrames++;

        // The first frame only anchors the sequence. It counts in TotalFrames but can never be a
        // gap, duplicate or reorder.
        if (!_hasLast)
        {
            _lastSequence = sequence;
            _hasLast = true;
            return;
        }

        // Unsigned 16-bit subtraction with overflow. The wrap works naturally:
        // turning 1 into 0 is delta 65535 which the code below treats as -1.
        var delta = unchecked((short)(sequence - _lastSequence));

        // delta is always in -32768..32767. For example, last 65535 and sequence 2 give delta 3:
        // two missed frames (0 and 1) plus one wrap.
        if (delta == 1)
        {
            _lastSequence = sequence;
            return;
        }

        if (delta == 0)
        {
            // A duplicate does not move the anchor.
            _duplicateEvents++;
            Log.Video.Warn(
                $"Duplicate sequence on {_streamLabel}: seq={sequence}");
            return;
        }

        if (delta > 1)
        {
            // Forward jump: could be normal gap or a wrap across 65535.
            var missed = delta - 1;
            // A backward jump of more than 32767 also lands here as a forward gap. For example,
            // 40000 then 3 gives delta 25539, which books 25538 missed frames and a wrap.
            _gapFrames += missed;

            // "Wrap" is when the new value is smaller than the old one even
            // though it's numerically larger going around the circle.
            if (sequence < _lastSequence)
            {
                _wrapEvents++;
            }
            Log.Video.Warn(
                $"Sequence gap on {_streamLabel}: missed {missed} frame(s) between seq={_lastSequence} and seq={sequence} (total gap frames: {_gapFrames})");
            _lastSequence = sequence;
            return;
        }

        // delta < 0 — either a reordered (small negative) or a generational
        // restart (large negative). The 64-frame window is the detector.
        if (delta >= -ReorderWindow)
        {
            // This covers delta from -64 to -1. For example, with last 110, a late 100 is a
            // reorder and the anchor stays at 110, so a following 111 is contiguous.
            _reorderEvents++;
            Log.Video.Warn(
                $"Reordered frame on {_streamLabel}: seq={sequence} after seq={_lastSequence}");
            // Don't move _lastSequence backwards; a later arrival of a larger
            // seq will catch up.
        }
        else
        {
            // Large backward jump: either the device restarted (counter
            // usually picks back up near 0) or a deeper reorder arrived late.
            // We can't distinguish the two cheaply, so just book it as a
            // restart and re-anchor. A real deep-reorder will re-anchor
            // again on the next fresh observation.
            _restartEvents++;
            Log.Video.Warn(
                $"Stream restart detected on {_streamLabel}: large backward jump from seq={_lastSequence} to seq={sequence}; resetting sequence tracking");
            // For example, last 5000 and sequence 3 give delta -4997: one restart is counted, no
            // gap is booked, and 4 becomes the next contiguous value.
            _lastSequence = sequence;
        }
    }

    /// <summary>
    /// A plain copy of the counters; it must be taken on the same serialised path as Observe.
    /// </summary>
    public SequenceGapStats Snapshot() => new(
        TotalFrames: _totalFrames,
        GapFrames: _gapFrames,
        ReorderEvents: _reorderEvents,
        DuplicateEvents: _duplicateEvents,
        WrapEvents: _wrapEvents,
        RestartEvents: _restartEvents);
}
