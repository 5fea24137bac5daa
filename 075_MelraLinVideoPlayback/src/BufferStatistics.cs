using System;
using System.Threading;

namespace MelraLin.Video.Playback;

/// <summary>
/// Tracks buffer metrics including hit rate, miss rate, and memory usage.
/// This class is thread-safe and can be used from multiple threads.
/// </summary>
public sealed class BufferStatistics
{
    private long _bufferHits;
    private long _bufferMisses;
    private long _framesDecoded;
    private long _framesEvicted;
    private long _seekCount;
    private long _totalDecodeTimeMs;
    /// <summary>
    /// The start time is stored as raw ticks in a long, so Reset can replace it atomically
    /// alongside the counters.
    /// </summary>
    private long _startTimeTicks = DateTime.UtcNow.Ticks;

    /// <summary>
    /// Total number of frame requests that could be satisfied from buffer.
    /// </summary>
    public long BufferHits => Interlocked.Read(ref _bufferHits);

    /// <summary>
    /// Total number of frame requests that required fresh decode.
    /// </summary>
    public long BufferMisses => Interlocked.Read(ref _bufferMisses);

    /// <summary>
    /// Total number of frames decoded since statistics started.
    /// </summary>
    public long FramesDecoded => Interlocked.Read(ref _framesDecoded);

    /// <summary>
    /// Total number of frames evicted due to memory limits.
    /// </summary>
    public long FramesEvicted => Interlocked.Read(ref _framesEvicted);

    /// <summary>
    /// Total number of buffer seek operations.
    /// </summary>
    public long SeekCount => Interlocked.Read(ref _seekCount);

    /// <summary>
    /// Total time spent decoding frames in milliseconds.
    /// </summary>
    public long TotalDecodeTimeMs => Interlocked.Read(ref _totalDecodeTimeMs);

    /// <summary>
    /// Gets the total number of frame requests.
    /// </summary>
    public long TotalRequests => BufferHits + BufferMisses;

    /// <summary>
    /// Gets the buffer hit rate as a percentage (0-100).
    /// </summary>
    public double HitRatePercent
    {
        get
        {
            // The total is read once, so the zero check and the divisor use the same value. For
            // example, 3 hits and 1 miss give 75.0, and no requests give 0.
            long total = TotalRequests;
            return total > 0 ? (BufferHits * 100.0 / total) : 0.0;
        }
    }

    /// <summary>
    /// Gets the average decode time per frame in milliseconds.
    /// </summary>
    public double AverageDecodeTimeMs
    {
        get
        {
            // Decodes recorded without a time still count as frames, so they lower the average.
            // For example, decodes of 10 ms, 20 ms and one unmeasured give 30 / 3 = 10 ms.
            long frames = FramesDecoded;
            return frames > 0 ? (double)TotalDecodeTimeMs / frames : 0.0;
        }
    }

    /// <summary>
    /// Gets the elapsed time since statistics started.
    /// </summary>
    public TimeSpan Elapsed => DateTime.UtcNow - new DateTime(
        Interlocked.Read(ref _startTimeTicks), DateTimeKind.Utc);

    /// <summary>
    /// Records a frame request that was satisfied from buffer.
    /// </summary>
    public void RecordHit()
    {
        Interlocked.Increment(ref _bufferHits);
    }

    /// <summary>
    /// Records a frame request that required decode.
    /// </summary>
    public void RecordMiss()
    {
        Interlocked.Increment(ref _bufferMisses);
    }

    /// <summary>
    /// Records frame decode completion with optional timing.
    /// </summary>
    /// <param name="decodeTimeMs">Time taken to decode in milliseconds (0 if not measured).</param>
    public void RecordDecode(long decodeTimeMs = 0)
    {
        Interlocked.Increment(ref _framesDecoded);
        // Zero or negative times are left out of the total, but the frame has already been counted
        // above.
        if (decodeTimeMs > 0)
        {
            Interlocked.Add(ref _totalDecodeTimeMs, decodeTimeMs);
        }
    }

    /// <summary>
    /// Records frame eviction due to memory pressure.
    /// </summary>
    /// <param name="count">Number of frames evicted.</param>
    public void RecordEviction(int count = 1)
    {
        // The count is added as given, with no range check.
        Interlocked.Add(ref _framesEvicted, count);
    }

    /// <summary>
    /// Records a seek operation on the buffer.
    /// </summary>
    public void RecordSeek()
    {
        Interlocked.Increment(ref _seekCount);
    }

    /// <summary>
    /// Resets all statistics counters.
    /// </summary>
    public void Reset()
    {
        // Each counter is cleared separately, so a concurrent reader or recorder can see some
        // fields reset and others not yet.
        Interlocked.Exchange(ref _bufferHits, 0);
        Interlocked.Exchange(ref _bufferMisses, 0);
        Interlocked.Exchange(ref _framesDecoded, 0);
        Interlocked.Exchange(ref _framesEvicted, 0);
        Interlocked.Exchange(ref _seekCount, 0);
        Interlocked.Exchange(ref _totalDecodeTimeMs, 0);
        Interlocked.Exchange(ref _startTimeTicks, DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// Returns a string representation of current statistics.
    /// </summary>
    public override string ToString() =>
        $"Hit Rate: {HitRatePercent:F1}% ({BufferHits}/{TotalRequests}), " +
        $"Decoded: {FramesDecoded}, Evicted: {FramesEvicted}, " +
        $"Seeks: {SeekCount}, Avg Decode: {AverageDecodeTimeMs:F2}ms";
}
