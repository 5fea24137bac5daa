/*
 * Tracks a pool of native buffers, keyed by pointer, and moves each buffer between an available
 * set and an active set. Initialize first disposes and drops any earlier pool, then registers the
 * new buffers as available. TryActivateBuffer moves a buffer from available to active, and
 * ReturnBuffer moves it back. Every state change and count read happens under one lock. After
 * Dispose, any further call throws ObjectDisposedException.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using MelraLin.Video.Core;   // NativeImage
using TelnoRen.Utilities.Ref; // Ref<T>

namespace MelraLin.Video.Spinnaker;

public sealed class BufferStateManager : IDisposable
{
    /// <summary>
    /// Static, so every instance shares this and the next counter. Together they limit the summary
    /// trace in Initialize to at most one per 10-second window.
    /// </summary>
    static DateTime _nextInitTraceTime = DateTime.UtcNow.AddSeconds(10);
    /// <summary>
    /// Counts the buffers registered since the last summary trace, across all instances.
    /// </summary>
    static int _buffersInitializedSinceLastLog = 0;

    /// <summary>
    /// Holds the set of known buffers. If Initialize receives the same pointer twice, the later
    /// BufferInfo replaces the earlier one here and the pointer is counted once.
    /// </summary>
    private readonly Dictionary<nint, BufferInfo> _bufferMapping = new();
    /// <summary>
    /// Keeps the pointers in the order Initialize received them, duplicates included, for
    /// GetAllBufferPointers.
    /// </summary>
    private readonly List<nint> _bufferPointers = new();
    /// <summary>
    /// Every known pointer sits in exactly one of these two sets, because each move removes it from
    /// one set before adding it to the other.
    /// </summary>
    private readonly HashSet<nint> _availableBuffers = new();
    private readonly HashSet<nint> _activeBuffers = new();
    private readonly object _lockObject = new();

    /// <summary>
    /// Built on first request and reset only by Clear, so a pool loaded by a later Initialize gets
    /// a fresh array.
    /// </summary>
    private nint[]? _cachedBufferPointers;
    private bool _isDisposed;

    public int TotalBuffers
    {
        get { lock (_lockObject) return _bufferMapping.Count; }
    }

    public int ActiveBuffers
    {
        get { lock (_lockObject) return _activeBuffers.Count; }
    }

    public int AvailableBuffers
    {
        get { lock (_lockObject) return _availableBuffers.Count; }
    }

    public void Initialize(IEnumerable<BufferInfo> buffers)
    {
        ArgumentNullException.ThrowIfNull(buffers);
        CheckDisposed();
        lock (_lockObject)
        {
            // Runs inside the outer lock, which is safe because Monitor locks are reentrant. It
            // disposes the previous buffers' NativeImage refs.
            Clear();

            foreach (BufferInfo buffer in buffers)
            {
                _bufferPointers.Add(buffer.BufferPtr);
                _bufferMapping[buffer.BufferPtr] = buffer;
                _availableBuffers.Add(buffer.BufferPtr);
                // Interlocked because the counter is shared across instances.
                Interlocked.Increment(ref _buffersInitializedSinceLastLog);
            }
            var now = DateTime.UtcNow;
            // Trace throttling: if the window has ended, the summary reports the count gathered
            // since the last summary and then starts a new 10-second window.
            if (now >= _nextInitTraceTime)
            {
                var count = Interlocked.Exchange(ref _buffersInitializedSinceLastLog, 0);
                _nextInitTraceTime = now.AddSeconds(10);
                global::MotionCatalyst.Logging.Log.Video.Trace($"Initialized {count} buffers in last {10} seconds");
            }
        
            global::MotionCatalyst.Logging.Log.Video.Trace($"BufferStateManager initialized with {this.TotalBuffers} buffers");
        }
    }

    /// <summary>
    /// Returns false for a zero pointer, an unknown pointer, or a buffer that is already active.
    /// For any known pointer, bufferInfo is filled in even when the result is false.
    /// </summary>
    public bool TryActivateBuffer(nint bufferPtr, out BufferInfo? bufferInfo)
    {
        CheckDisposed();
        bufferInfo = null;
        if (bufferPtr == IntPtr.Zero)
        {
            return false;
        }
        lock (_lockObject)
        {
            if (!_bufferMapping.TryGetValue(bufferPtr, out bufferInfo))
            {
                return false;
            }
            if (_availableBuffers.Remove(bufferPtr))
            {
                _activeBuffers.Add(bufferPtr);
                return true;
            }
            if (_activeBuffers.Contains(bufferPtr))
            {
                global::MotionCatalyst.Logging.Log.Video.Error($"Buffer {bufferInfo.Index} is already active");
            }
            return false;
        }
    }

    /// <summary>
    /// Returns false for a zero pointer, an unknown pointer, or a buffer that is not active. A
    /// second return of the same buffer therefore fails quietly.
    /// </summary>
    public bool ReturnBuffer(nint bufferPtr)
    {
        CheckDisposed();
        if (bufferPtr == IntPtr.Zero)
        {
            return false;
        }
        lock (_lockObject)
        {
            if (!_bufferMapping.ContainsKey(bufferPtr))
            {
                return false;
            }
            if (_activeBuffers.Remove(bufferPtr))
            {
                _availableBuffers.Add(bufferPtr);
                return true;
            }
            return false;
        }
    }

    public nint[] GetAllBufferPointers()
    {
        CheckDisposed();
        lock (_lockObject)
        {
            // Every caller gets the same array instance until Clear runs.
            return _cachedBufferPointers ??= _bufferPointers.ToArray();
        }
    }

    public BufferStatistics GetStatistics()
    {
        CheckDisposed();
        lock (_lockObject)
        {
            // The property reads re-enter the lock, so all four values come from one state. For
            // example, 3 active out of 12 gives 25.0.
            return new BufferStatistics
            {
                TotalBuffers = TotalBuffers,
                ActiveBuffers = ActiveBuffers,
                AvailableBuffers = AvailableBuffers,
                UtilizationPercentage = TotalBuffers > 0 ? (ActiveBuffers * 100.0) / TotalBuffers : 0.0
            };
        }
    }

    /// <summary>
    /// Pressure is high when 5 or fewer buffers are free. A pool of 5 or fewer buffers is always
    /// reported as high.
    /// </summary>
    public bool IsBufferPressureHigh()
    {
        CheckDisposed();
        const int pressureThreshold = 5;
        return AvailableBuffers <= pressureThreshold;
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types")]
    public void Clear()
    {
        CheckDisposed();
        lock (_lockObject)
        {
            foreach (var bufferInfo in _bufferMapping.Values)
            {
                // A failed dispose is logged and skipped, so the remaining refs are still disposed
                // and the collections are still emptied.
                try
                {
                    if (bufferInfo.NativeImage is { } refImage)
                    {
                        refImage.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    global::MotionCatalyst.Logging.Log.Video.Error(ex, "Failed to dispose buffer reference");
                }
            }
            _bufferPointers.Clear();
            _bufferMapping.Clear();
            _availableBuffers.Clear();
            _activeBuffers.Clear();
            _cachedBufferPointers = null;
            global::MotionCatalyst.Logging.Log.Video.Trace("BufferStateManager cleared and disposed buffer references");
        }
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types")]
    public void Dispose()
    {
        // A second Dispose does nothing. If Clear throws, the error is logged and the object is
        // still marked disposed.
        if (_isDisposed) return;
        try
        {
            Clear();
        }
        catch (Exception ex)
        {
            global::MotionCatalyst.Logging.Log.Video.Error(ex, "Error during BufferStateManager disposal");
        }
        _isDisposed = true;
    }

    private void CheckDisposed()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
    }
}

/// <summary>
/// Describes one registered buffer. Clear disposes its NativeImage ref.
/// </summary>
public sealed class BufferInfo
{
    public int Index { get; set; }
    public nint BufferPtr { get; set; }

    public Ref<NativeImage>? NativeImage { get; set; }

    /// <summary>
    /// The X16 format pads the pointer to 16 hexadecimal digits.
    /// </summary>
    public override string ToString() => $"Buffer[{Index}]: ptr={BufferPtr:X16}";
}

/// <summary>
/// A point-in-time snapshot produced by GetStatistics. Changing it does not affect the manager.
/// </summary>
public sealed class BufferStatistics
{
    public int TotalBuffers { get; set; }
    public int ActiveBuffers { get; set; }
    public int AvailableBuffers { get; set; }
    public double UtilizationPercentage { get; set; }

    public override string ToString() =>
        $"Buffers: Active={ActiveBuffers}/{TotalBuffers} ({UtilizationPercentage:F1}%), Available={AvailableBuffers}";
}
