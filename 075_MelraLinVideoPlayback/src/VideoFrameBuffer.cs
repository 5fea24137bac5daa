using System.Collections.Concurrent;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Playback;

/// <summary>
/// Thread-safe ring buffer holding decoded video frames around the current playhead.
/// Handles adjacent frame lookup for temporal effects and supports epoch-based seek safety.
/// </summary>
/// <remarks>
/// <para>
/// Keyed by source frame index in the underlying video.
/// </para>
/// <para>
/// Adjacent images for temporal effects are taken from the neighbouring buffered frames.
/// </para>
/// <para>
/// IMPORTANT: IVideoFrame is disposable natively - consumer MUST call Dispose()
/// when done with a frame to free native memory. This class manages disposal internally.
/// </para>
/// </remarks>
public sealed class VideoFrameBuffer : IDisposable
{
    private readonly VideoFrameBufferConfig _config;
    private readonly TimeSpan _frameDuration;
    private readonly object _lock = new();
    
    // Buffer state
    private readonly Dictionary<int, Ref<IVideoFrame>> _frames = [];
    /// <summary>
    /// Keys are gathered first and removed afterwards, because a Dictionary cannot be changed while
    /// its keys are being enumerated.
    /// </summary>
    private readonly List<int> _pruneList = [];  // Pre-allocated for pruning, reused each call
    private int _currentPlaybackIndex;
    /// <summary>
    /// Goes up by one on every flush; a frame is accepted only if it was decoded under the epoch
    /// that is current when it is enqueued.
    /// </summary>
    private long _seekEpoch;
    private DecodeDirection _decodeDirection;
    private bool _isDisposed;
    private readonly int _totalFrameCount;
    private readonly int _lookaheadFrames;
    private readonly int _lookbehindFrames;
    
    /// <summary>
    /// Statistics for monitoring buffer performance.
    /// </summary>
    public BufferStatistics Statistics { get; } = new();

    /// <summary>
    /// Creates a new frame buffer with the specified configuration.
    /// </summary>
    /// <param name="frameDuration">Duration of a single frame.</param>
    /// <param name="totalFrameCount">Total frames in the source video.</param>
    /// <param name="config">Buffer configuration. If null, uses defaults.</param>
    /// <param name="estimatedFrameSizeBytes">Estimated size per decoded frame for memory calculations.</param>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when totalFrameCount is less than or equal to zero.</exception>
    public VideoFrameBuffer(
        TimeSpan frameDuration,
        int totalFrameCount,
        VideoFrameBufferConfig? config = null,
        long estimatedFrameSizeBytes = 0)
    {
        if (totalFrameCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(totalFrameCount), totalFrameCount, "Frame count must be positive");
        }
        
        _frameDuration = frameDuration;
        _totalFrameCount = totalFrameCount;
        _config = config ?? new VideoFrameBufferConfig();
        
        // Calculate frame counts based on time durations
        if (frameDuration.Ticks > 0)
        {
            // Window sizes come from integer division of durations. For example, 750 ms at 40 ms
            // per frame gives 18 frames, with the remainder truncated.
            _lookaheadFrames = (int)(_config.Lookahead.Ticks / frameDuration.Ticks);
            _lookbehindFrames = (int)(_config.Lookbehind.Ticks / frameDuration.Ticks);
        }
        else
        {
            // With no usable frame duration, each window falls back to a fixed 30 frames.
            _lookaheadFrames = 30;
            _lookbehindFrames = 30;
        }

        if (estimatedFrameSizeBytes > 0 && _config.MaxMemoryBytes > 0)
        {
            // Example: a 200 MB budget with 8 MB frames gives 25 frames; 36 requested frames would
            // be scaled by 25/36, to 12 ahead and 12 behind.
            int maxByMemory = (int)(_config.MaxMemoryBytes / estimatedFrameSizeBytes);
            maxByMemory = Math.Max(maxByMemory, 2); // At least prev + current
            int totalRequested = _lookaheadFrames + _lookbehindFrames;

            if (totalRequested > maxByMemory)
            {
                // Scale both down proportionally to fit within memory budget
                double scale = (double)maxByMemory / totalRequested;
                // Each side keeps at least one frame, so small budgets can still go a little over
                // maxByMemory.
                _lookaheadFrames = Math.Max(1, (int)(_lookaheadFrames * scale));
                _lookbehindFrames = Math.Max(1, (int)(_lookbehindFrames * scale));
                Log.Video.Info($"VideoFrameBuffer: Memory limit {_config.MaxMemoryBytes / (1024*1024)}MB caps buffer " +
                    $"to {maxByMemory} frames ({estimatedFrameSizeBytes / 1024}KB/frame)");
            }
        }
        
        Log.Video.Debug($"VideoFrameBuffer: created with lookahead={_lookaheadFrames} frames, lookbehind={_lookbehindFrames} frames");
    }
    
    /// <summary>
    /// Current seek epoch. Producer must capture this before starting decode
    /// and pass it to Enqueue(). Mismatch causes the frame to be discarded.
    /// </summary>
    public long SeekEpoch
    {
        get { lock (_lock) return _seekEpoch; }
    }
    
    /// <summary>
    /// Current decode direction for speculative loading.
    /// </summary>
    public DecodeDirection DecodeDirection
    {
        get { lock (_lock) return _decodeDirection; }
        set { lock (_lock) _decodeDirection = value; }
    }
    
    /// <summary>
    /// Current playback position (source frame index).
    /// </summary>
    public int CurrentPlaybackIndex
    {
        get { lock (_lock) return _currentPlaybackIndex; }
    }
    
    /// <summary>
    /// Number of frames currently in the buffer.
    /// </summary>
    public int BufferedFrameCount
    {
        get { lock (_lock) return _frames.Count; }
    }
    
    /// <summary>
    /// Check if a source frame index is currently in the buffer.
    /// </summary>
    public bool IsInBuffer(int sourceIndex)
    {
        lock (_lock) return _frames.ContainsKey(sourceIndex);
    }
    
    /// <summary>
    /// Check if a source frame index falls within the configured buffer range
    /// (regardless of whether it's currently decoded).
    /// </summary>
    public bool IsInBufferRange(int sourceIndex)
    {
        lock (_lock)
        {
            // Unlike GetBufferRange this is not clamped to the video bounds, so negative indices
            // near the start still count as in range.
            int start = _currentPlaybackIndex - _lookbehindFrames;
            int end = _currentPlaybackIndex + _lookaheadFrames;
            return sourceIndex >= start && sourceIndex <= end;
        }
    }
    
    /// <summary>
    /// Get the buffer range (Start, End inclusive) for the current playback position.
    /// </summary>
    public (int Start, int End) GetBufferRange()
    {
        lock (_lock)
        {
            int start = Math.Max(0, _currentPlaybackIndex - _lookbehindFrames);
            int end = Math.Min(_totalFrameCount - 1, _currentPlaybackIndex + _lookaheadFrames);
            return (start, end);
        }
    }
    
    /// <summary>
    /// Try to peek a buffered frame without removing it.
    /// Returns false if the frame is not in the buffer.
    /// </summary>
    public bool TryPeek(int sourceIndex, out Ref<IVideoFrame>? frame)
    {
        lock (_lock)
        {
            if (_frames.TryGetValue(sourceIndex, out var rf))
            {
                // Share hands out a separate reference; the caller must dispose it, and pruning in
                // the buffer does not free the frame while that reference is held.
                frame = rf.Share();
                return true;
            }
            frame = null;
            return false;
        }
    }
    
    /// <summary>
    /// Try to retrieve a frame and its adjacent images for temporal effects.
    /// Returns false if current frame is not in the buffer.
    /// Note: The caller is responsible for disposing returned Ref images.
    /// </summary>
    public bool TryGetWindow(
        int sourceIndex,
        out Ref<NativeImage>? prev,
        out Ref<IVideoFrame>? current,
        out Ref<NativeImage>? next)
    {
        lock (_lock)
        {
            if (!_frames.TryGetValue(sourceIndex, out var rc))
            {
                prev = null;
                current = null;
                next = null;
                return false;
            }
            
            current = rc.Share();
            
            // Get prev from buffer, or reuse current's original image if at buffer edge
            if (_frames.TryGetValue(sourceIndex - 1, out var rPrev))
            {
                prev = rPrev.Value.ShareImage();
            }
            else
            {
                prev = rc.Value.ShareImage();
            }
            
            // Get next from buffer, or reuse current's original image if at buffer edge
            if (_frames.TryGetValue(sourceIndex + 1, out var rNext))
            {
                next = rNext.Value.ShareImage();
            }
            else
            {
                next = rc.Value.ShareImage();
            }
            
            return true;
        }
    }
    
    /// <summary>
    /// Store a decoded frame if it belongs to the current epoch and position.
    /// The epoch check prevents late-arriving frames from contaminating a new seek.
    /// Buffer takes ownership of frame lifetime - do not dispose after calling Enqueue.
    /// </summary>
    /// <param name="frame">The decoded video frame. Ownership transfers to buffer.</param>
    /// <param name="frameIndex">The source frame index.</param>
    /// <param name="epoch">The epoch the producer was operating under.</param>
    /// <returns>True if enqueued to buffer. False if dropped (ownership returns to caller).</returns>
    public bool Enqueue(Ref<IVideoFrame> frame, int frameIndex, long epoch)
    {
        lock (_lock)
        {
            // Epoch mismatch = discarded
            if (epoch != _seekEpoch)
            {
                return false;
            }
            
            // Index range check
            if (!IsInBufferRangeInternal(frameIndex))
            {
                return false;
            }
            
            // Handle frame replacement (e.g., after seek)
            if (_frames.TryGetValue(frameIndex, out var existing))
            {
                // A frame already stored at this index is disposed before being overwritten, so
                // its native memory is not leaked.
                existing.Dispose();
            }
            
            _frames[frameIndex] = frame;
            
            // Preemptively clean up out-of-range frames after enqueue
            PruneOutOfRangeFrames();
            return true;
        }
    }
    
    /// <summary>
    /// Update the playback position and preemptively evict far-away frames.
    /// Call this before sampling/decoding begins for the new frame.
    /// </summary>
    public void UpdatePlaybackPosition(int newIndex)
    {
        lock (_lock)
        {
            // The playhead is clamped to valid frames, while the window around it may still extend
            // past either end.
            _currentPlaybackIndex = Math.Clamp(newIndex, 0, _totalFrameCount - 1);
            PruneOutOfRangeFrames();
        }
    }
    
    /// <summary>
    /// Flush all frames and start fresh at a new position.
    /// Increments the epoch to invalidate any in-flight producer frames.
    /// </summary>
    /// <param name="newIndex">The new playback position.</param>
    /// <returns>The new seek epoch that the producer should capture.</returns>
    public long FlushAndSeek(int newIndex)
    {
        lock (_lock)
        {
            int flushedCount = _frames.Count;
            
            foreach (var frame in _frames.Values)
            {
                frame.Dispose();
            }
            _frames.Clear();
            
            _currentPlaybackIndex = Math.Clamp(newIndex, 0, _totalFrameCount - 1);
            // Bumped after the clear and under the same lock, so no frame from the old epoch can
            // arrive between the flush and the increment.
            _seekEpoch++;
            
            if (flushedCount > 0)
            {
                Statistics.RecordEviction(flushedCount);
            }
            Statistics.RecordSeek();
            
            Log.Video.Debug($"VideoFrameBuffer: FlushAndSeek to index {_currentPlaybackIndex}, new epoch {_seekEpoch}");

            return _seekEpoch;
        }
    }
    
    /// <summary>
    /// Seek to a new position. If the target is within the buffer range, updates position
    /// and returns whether the frame was already buffered. Otherwise, flushes and increments epoch, returning false.
    /// </summary>
    /// <param name="newIndex">The target playback position.</param>
    /// <param name="currentEpoch">The current epoch (new epoch if a flush occurs).</param>
    /// <returns>True if frame was in buffer; false otherwise.</returns>
    public bool SeekTo(int newIndex, out long currentEpoch)
    {
        lock (_lock)
        {
            // Read before any flush, because a flush would empty the dictionary.
            bool wasInBuffer = _frames.ContainsKey(newIndex);
            // Seeking inside the window keeps the decoded frames and the epoch, so nothing needs
            // to be decoded again.
            if (IsInBufferRangeInternal(newIndex))
            {
                _currentPlaybackIndex = Math.Clamp(newIndex, 0, _totalFrameCount - 1);
                PruneOutOfRangeFrames();
                currentEpoch = _seekEpoch;
                return wasInBuffer;
            }
            
            // The lock is re-entrant, so calling FlushAndSeek while holding it does not deadlock.
            currentEpoch = FlushAndSeek(newIndex);
            return false;
        }
    }
    
    /// <summary>
    /// Check if buffer needs more frames based on the decode direction.
    /// Forward: measures frames ahead. Backward: measures frames behind.
    /// </summary>
    public (bool NeedsRefill, bool IsFull, int ForwardCount, int BackwardCount) GetFillStatus()
    {
        lock (_lock)
        {
            int fwdCount = 0;
            int bwdCount = 0;
            
            foreach (var key in _frames.Keys)
            {
                // The frame at the playhead itself counts on neither side.
                if (key > _currentPlaybackIndex)
                    fwdCount++;
                else if (key < _currentPlaybackIndex)
                    bwdCount++;
            }
            
            int refillThresholdFrames = _frameDuration.Ticks > 0
                ? (int)(_config.RefillThreshold.Ticks / _frameDuration.Ticks)
                : 10;
            
            int pauseThresholdFrames = _frameDuration.Ticks > 0
                ? (int)(_config.PauseThreshold.Ticks / _frameDuration.Ticks)
                : 30;

            // Bidirectional is measured like Forward, so the frames ahead of the playhead alone
            // decide refill and pause.
            int currentCount = _decodeDirection == DecodeDirection.Backward ? bwdCount : fwdCount;
            bool needsRefill = currentCount < refillThresholdFrames;
            // With the defaults at 40 ms per frame: refill below 6 frames, full at 25. The pause
            // mark can exceed the 18-frame lookahead, so a forward buffer may never report full
            // and the producer relies on null decode indices to idle.
            bool isFull = currentCount >= pauseThresholdFrames;

            return (needsRefill, isFull, fwdCount, bwdCount);
        }
    }

    /// <summary>
    /// Get the next frame index for forward decode.
    /// </summary>
    public int? GetNextDecodeIndex()
    {
        lock (_lock)
        {
            int endFrame = Math.Min(_totalFrameCount - 1, _currentPlaybackIndex + _lookaheadFrames);
            // The scan begins at the playhead itself, so the current frame is decoded before
            // anything ahead of it.
            for (int i = _currentPlaybackIndex; i <= endFrame; i++)
            {
                if (!_frames.ContainsKey(i))
                    return i;
            }
            return null;
        }
    }

    /// <summary>
    /// Get the previous frame index for backward decode.
    /// </summary>
    public int? GetPrevDecodeIndex()
    {
        lock (_lock)
        {
            int startFrame = Math.Max(0, _currentPlaybackIndex - _lookbehindFrames);
            // The scan begins just behind the playhead and moves away from it, so the nearest
            // missing frames come first.
            for (int i = _currentPlaybackIndex - 1; i >= startFrame; i--)
            {
                if (!_frames.ContainsKey(i))
                    return i;
            }
            return null;
        }
    }
    
    /// <summary>
    /// Dispose all buffered frames and clear the buffer.
    /// </summary>
    public void Dispose()
    {
        // The early check is outside the lock, so two concurrent calls can both pass it; the
        // second then only clears an empty dictionary.
        if (_isDisposed) return;

        lock (_lock)
        {
            foreach (var frame in _frames.Values)
            {
                frame.Dispose();
            }
            _frames.Clear();

            _isDisposed = true;
        }
    }

    private bool IsInBufferRangeInternal(int sourceIndex)
    {
        // Callers must already hold _lock.
        int start = _currentPlaybackIndex - _lookbehindFrames;
        int end = _currentPlaybackIndex + _lookaheadFrames;
        return sourceIndex >= start && sourceIndex <= end;
    }
    
    private void PruneOutOfRangeFrames()
    {
        _pruneList.Clear();
        
        foreach (var key in _frames.Keys)
        {
            if (!IsInBufferRangeInternal(key))
            {
                _pruneList.Add(key);
            }
        }
        
        foreach (var key in _pruneList)
        {
            if (_frames.TryGetValue(key, out var frame))
            {
                frame.Dispose();
                _frames.Remove(key);
            }
        }
        
        if (_pruneList.Count > 0)
        {
            // Removed frames are disposed, but a frame still shared through TryPeek or
            // TryGetWindow is held by that reference.
            Statistics.RecordEviction(_pruneList.Count);
            Log.Video.Trace($"VideoFrameBuffer: Pruned {_pruneList.Count} out-of-range frames");
        }
    }
}
