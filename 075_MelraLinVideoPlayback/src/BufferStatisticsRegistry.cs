using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelraLin.Video.Playback;

/// <summary>
/// Global registry for tracking buffer statistics across all VideoFrameBuffer instances.
/// Enables monitoring of overall system performance.
/// </summary>
public static class BufferStatisticsRegistry
{
    /// <summary>
    /// Entries are keyed by buffer id. Registering an id that is already present replaces its
    /// entry.
    /// </summary>
    private static readonly ConcurrentDictionary<string, BufferStatisticsEntry> _entries = new();
    /// <summary>
    /// Zero or negative means there is no shared limit.
    /// </summary>
    private static long _globalMemoryLimitBytes;
    private static long _totalAllocatedBytes;

    /// <summary>
    /// Sets the global memory limit for all buffers in bytes.
    /// 0 means no global limit (each buffer uses its own limit).
    /// </summary>
    public static void SetGlobalMemoryLimit(long limitBytes) =>
        Interlocked.Exchange(ref _globalMemoryLimitBytes, limitBytes);

    /// <summary>
    /// Gets the global memory limit in bytes, or 0 if not set.
    /// </summary>
    public static long GlobalMemoryLimitBytes => Interlocked.Read(ref _globalMemoryLimitBytes);

    /// <summary>
    /// Gets the total bytes currently allocated across all buffers.
    /// </summary>
    public static long TotalAllocatedBytes => Interlocked.Read(ref _totalAllocatedBytes);

    /// <summary>
    /// Attempts to allocate memory within global limits.
    /// </summary>
    /// <param name="bytes">Bytes to allocate.</param>
    /// <returns>True if allocation succeeded, false if global limit exceeded.</returns>
    public static bool TryAllocate(long bytes)
    {
        long limit = Interlocked.Read(ref _globalMemoryLimitBytes);
        // Without a limit every request succeeds, but the bytes are still added to the running
        // total.
        if (limit <= 0)
        {
            Interlocked.Add(ref _totalAllocatedBytes, bytes);
            return true;
        }

        // Adding first and then checking the returned sum makes reserve-and-test one atomic step.
        // For example, with a limit of 100, a total of 90 and a request of 20, the sum is 110.
        // That is over the limit, so the 20 is taken back and the call returns false.
        long newTotal = Interlocked.Add(ref _totalAllocatedBytes, bytes);
        if (newTotal > limit)
        {
            Interlocked.Add(ref _totalAllocatedBytes, -bytes);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Releases memory allocation.
    /// </summary>
    /// <param name="bytes">Bytes to release.</param>
    public static void Release(long bytes) => Interlocked.Add(ref _totalAllocatedBytes, -bytes);

    /// <summary>
    /// Registers a buffer for statistics tracking.
    /// </summary>
    /// <param name="id">Unique identifier for the buffer.</param>
    /// <param name="statistics">BufferStatistics instance to track.</param>
    /// <param name="label">Human-readable label (e.g., file name).</param>
    /// <param name="estimatedMemoryBytes">Estimated memory usage in bytes.</param>
    public static void Register(string id, BufferStatistics statistics,
        string label, long estimatedMemoryBytes = 0) =>
        _entries[id] = new BufferStatisticsEntry(id, statistics, label, estimatedMemoryBytes);

    /// <summary>
    /// Unregisters a buffer from statistics tracking.
    /// </summary>
    /// <param name="id">Buffer identifier to unregister.</param>
    public static void Unregister(string id)
    {
        // Bytes go back to the shared total only when an entry was actually removed and its
        // estimate is positive. An unknown id does nothing.
        if (_entries.TryRemove(id, out var entry) && entry.EstimatedMemoryBytes > 0)
        {
            Release(entry.EstimatedMemoryBytes);
        }
    }

    /// <summary>
    /// Gets all registered buffer statistics.
    /// </summary>
    public static IReadOnlyList<BufferStatisticsEntry> GetAll() => _entries.Values.ToList();

    /// <summary>
    /// Gets aggregate metrics across all registered buffers.
    /// </summary>
    public static AggregateBufferStatistics GetAggregate()
    {
        // The values are copied first, so the count and the sums come from one stable list while
        // other threads register or unregister.
        var entries = _entries.Values.ToList();
        long totalHits = 0;
        long totalMisses = 0;
        long totalDecoded = 0;
        long totalEvicted = 0;
        long totalSeeks = 0;
        long totalDecodeTimeMs = 0;

        // Each counter is read on its own, so the sums can mix moments from a buffer that is still
        // recording.
        foreach (var entry in entries)
        {
            totalHits += entry.Statistics.BufferHits;
            totalMisses += entry.Statistics.BufferMisses;
            totalDecoded += entry.Statistics.FramesDecoded;
            totalEvicted += entry.Statistics.FramesEvicted;
            totalSeeks += entry.Statistics.SeekCount;
            totalDecodeTimeMs += entry.Statistics.TotalDecodeTimeMs;
        }

        long totalRequests = totalHits + totalMisses;
        // Rates are computed from the summed counts, so buffers with more requests weigh more than
        // in a plain mean of per-buffer rates. Zero requests or zero decoded frames give 0.
        double hitRate = totalRequests > 0 ? (totalHits * 100.0 / totalRequests) : 0.0;
        double avgDecodeTime = totalDecoded > 0 ? (double)totalDecodeTimeMs / totalDecoded : 0.0;

        return new AggregateBufferStatistics(
            ActiveBuffers: entries.Count,
            TotalHits: totalHits,
            TotalMisses: totalMisses,
            TotalRequests: totalRequests,
            HitRatePercent: hitRate,
            TotalFramesDecoded: totalDecoded,
            TotalFramesEvicted: totalEvicted,
            TotalSeeks: totalSeeks,
            AverageDecodeTimeMs: avgDecodeTime);
    }
}

/// <summary>
/// Represents a registered buffer's statistics entry.
/// </summary>
/// <param name="Id">Unique buffer identifier.</param>
/// <param name="Statistics">BufferStatistics instance.</param>
/// <param name="Label">Human-readable label.</param>
/// <param name="EstimatedMemoryBytes">Estimated memory usage in bytes.</param>
public sealed record BufferStatisticsEntry(
    string Id,
    BufferStatistics Statistics,
    string Label,
    long EstimatedMemoryBytes = 0);

/// <summary>
/// Aggregate statistics across all registered buffers.
/// </summary>
/// <param name="ActiveBuffers">Number of active buffers.</param>
/// <param name="TotalHits">Total cache hits across all buffers.</param>
/// <param name="TotalMisses">Total cache misses across all buffers.</param>
/// <param name="TotalRequests">Total requests across all buffers.</param>
/// <param name="HitRatePercent">Overall hit rate percentage.</param>
/// <param name="TotalFramesDecoded">Frames decoded across all buffers.</param>
/// <param name="TotalFramesEvicted">Frames evicted across all buffers.</param>
/// <param name="TotalSeeks">Total seek operations across all buffers.</param>
/// <param name="AverageDecodeTimeMs">Average decode time across all buffers.</param>
public sealed record AggregateBufferStatistics(
    int ActiveBuffers,
    long TotalHits,
    long TotalMisses,
    long TotalRequests,
    double HitRatePercent,
    long TotalFramesDecoded,
    long TotalFramesEvicted,
    long TotalSeeks,
    double AverageDecodeTimeMs);
