using System.Threading;

namespace MelraLin.Video.Playback;

/// <summary>
/// Tracks global memory usage across all video frame buffers.
/// </summary>
public static class GlobalBufferMemoryTracker
{
    private static long _totalAllocatedBytes;
    private static long _maxBytes = 0; // 0 = unlimited

    /// <summary>
    /// Sets the global memory limit in bytes. Set to 0 for unlimited.
    /// </summary>
    public static void SetGlobalLimit(long maxBytes)
    {
        // Changing the limit leaves the current total as it is. If the limit is lowered below that
        // total, TryAllocate fails until releases bring the total under it.
        _maxBytes = maxBytes;
    }

    /// <summary>
    /// Gets the maximum allowed memory in bytes.
    /// </summary>
    public static long MaxBytes => _maxBytes;

    /// <summary>
    /// Gets the currently allocated bytes across all buffers.
    /// </summary>
    public static long TotalAllocatedBytes => Interlocked.Read(ref _totalAllocatedBytes);

    /// <summary>
    /// Tries to allocate bytes, returns false if would exceed global limit.
    /// </summary>
    /// <param name="bytes">The number of bytes to allocate.</param>
    /// <returns>True if allocation succeeded, false if exceeded global limit.</returns>
    public static bool TryAllocate(long bytes)
    {
        // With no limit the request succeeds and is added to the running total.
        if (_maxBytes <= 0) // unlimited
        {
            Interlocked.Add(ref _totalAllocatedBytes, bytes);
            return true;
        }

        // The bytes are reserved first and the sum is then tested. An overshoot is taken back
        // before returning false.
        var newTotal = Interlocked.Add(ref _totalAllocatedBytes, bytes);
        if (newTotal > _maxBytes)
        {
            Interlocked.Add(ref _totalAllocatedBytes, -bytes);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Releases bytes back to the global pool.
    /// </summary>
    /// <param name="bytes">The number of bytes to release.</param>
    public static void Release(long bytes)
    {
        Interlocked.Add(ref _totalAllocatedBytes, -bytes);
    }

    /// <summary>
    /// Resets the global tracker completely.
    /// </summary>
    public static void Reset()
    {
        _totalAllocatedBytes = 0;
        _maxBytes = 0;
    }
}
