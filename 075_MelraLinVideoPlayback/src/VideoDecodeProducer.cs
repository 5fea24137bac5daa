using MotionCatalyst.Logging;

namespace MelraLin.Video.Playback;

/// <summary>
/// Background task that continuously decodes frames from the video using the provided <see cref="IFrameDecoder"/>.
/// Runs in a dedicated thread or TPL task, filling the <see cref="VideoFrameBuffer"/> with decoded frames.
/// </summary>
/// <remarks>
/// <para>
/// The producer loop:
/// 1. Check if buffer needs filling
/// 2. Determine next frame index based on direction
/// 3. Decode using the frame decoder
/// 4. Enqueue into buffer (with epoch check for seek safety)
/// 5. Sleep briefly if buffer is full
/// </para>
/// <para>
/// The decoder handles all video-specific concerns.
/// The producer only deals with frame indices and epoch coordination.
/// </para>
/// </remarks>
public sealed class VideoDecodeProducer : IDisposable
{
        private readonly VideoFrameBuffer _buffer;
    private readonly IFrameDecoder _decoder;
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Starts signalled, so the loop runs as soon as Start is called; Pause resets it and the loop
    /// then blocks in Wait until Resume or Stop sets it again.
    /// </summary>
    private readonly ManualResetEventSlim _resumeEvent = new(initialState: true);
    private readonly object _lock = new();

    private Task? _producerTask;
    private volatile bool _isDisposed;
    private long _currentEpoch;

    /// <summary>
    /// Creates a new decode producer.
    /// </summary>
    /// <param name="buffer">The frame buffer to fill with decoded frames.</param>
    /// <param name="decoder">The frame decoder that produces IVideoFrames. Ownership transfers.</param>
    public VideoDecodeProducer(VideoFrameBuffer buffer, IFrameDecoder decoder)
    {
        _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        _decoder = decoder ?? throw new ArgumentNullException(nameof(decoder));
        // Begins on the buffer's current epoch so that frames decoded before any seek are not
        // rejected as stale.
        _currentEpoch = buffer.SeekEpoch;
    }

    /// <summary>
    /// Starts the background producer task.
    /// </summary>
    public void Start()
    {
        // A second call to Start is ignored, so only one producer loop ever runs against the
        // buffer.
        if (_producerTask != null)
        {
            return;
        }

        // LongRunning asks for a dedicated thread, because the loop blocks and sleeps rather than
        // finishing quickly.
        _producerTask = Task.Factory.StartNew(
            ProducerLoop,
            _cts.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);

        Log.Video.Debug("VideoDecodeProducer: Started producer task");
    }

    /// <summary>
    /// Stops the producer task and waits for it to complete.
    /// </summary>
    public void Stop()
    {
        _cts.Cancel();
        // Setting the event after cancelling wakes a paused loop, so it can see the cancellation
        // instead of holding Wait until the timeout.
        _resumeEvent.Set(); // Unblock if paused

        try
        {
            // The wait is capped at two seconds; a decode still running after that is left to
            // finish on its own while Stop returns.
            _producerTask?.Wait(TimeSpan.FromSeconds(2));
        }
        catch (AggregateException)
        {
            // Expected on cancellation
        }

        Log.Video.Debug("VideoDecodeProducer: Stopped producer task");
    }

    /// <summary>
    /// Pauses decode production (e.g., during seek before buffer flush).
    /// The producer will block until Resume() is called.
    /// </summary>
    public void Pause()
    {
        lock (_lock)
        {
            _resumeEvent.Reset();
        }
        Log.Video.Trace("VideoDecodeProducer: Paused");
    }

    /// <summary>
    /// Resumes decode production after a pause.
    /// </summary>
    public void Resume()
    {
        lock (_lock)
        {
            _resumeEvent.Set();
        }
        Log.Video.Trace("VideoDecodeProducer: Resumed");
    }

    /// <summary>
    /// Notifies the producer of a seek. The producer will update its epoch
    /// and continue filling from the new target position.
    /// </summary>
    /// <param name="newTargetIndex">The new target frame index.</param>
    /// <param name="newEpoch">The new epoch from the buffer's FlushAndSeek().</param>
    public void NotifySeek(int newTargetIndex, long newEpoch)
    {
        lock (_lock)
        {
            // Both the epoch and the resume happen after FlushAndSeek has already cleared the
            // buffer, so the loop restarts against the emptied buffer at the new position.
            _currentEpoch = newEpoch;
        }
        Resume();
    }

    /// <summary>
    /// Sets the target index for where the producer should fill from.
    /// </summary>
    public void UpdateTarget(int targetIndex)
    {
        // No-op - producer reads current playback position from buffer directly
    }

    private void ProducerLoop()
    {
        Log.Video.Debug("VideoDecodeProducer: Producer loop started");

        while (!_isDisposed && !_cts.Token.IsCancellationRequested)
        {
            try
            {
                // Wait throws OperationCanceledException once Stop cancels, which ends the loop
                // below.
                _resumeEvent.Wait(_cts.Token);

                // Check buffer fill level
                var (needsRefill, isFull, forwardCount, backwardCount) = _buffer.GetFillStatus();

                // The buffer is full and not below the refill mark in the active direction, so the
                // loop polls every 10 ms instead of spinning.
                if (isFull && !needsRefill)
                {
                    Thread.Sleep(10);
                    continue;
                }

                long activeEpoch;
                lock (_lock)
                {
                    activeEpoch = _currentEpoch;
                }

                var bufferEpoch = _buffer.SeekEpoch;
                // The buffer was flushed by a seek this producer was not told about; the loop
                // takes the new epoch and starts over so it never decodes under a stale one.
                if (activeEpoch != bufferEpoch)
                {
                    lock (_lock)
                    {
                        _currentEpoch = _buffer.SeekEpoch;
                    }
                    continue;
                }

                // Determine next frame index
                int? nextIndex = null;
                var direction = _buffer.DecodeDirection;

                switch (direction)
                {
                    case DecodeDirection.Forward:
                        nextIndex = _buffer.GetNextDecodeIndex();
                        break;
                    case DecodeDirection.Backward:
                        nextIndex = _buffer.GetPrevDecodeIndex();
                        break;
                    // Forward gaps come first, and frames behind the playhead are filled only once
                    // the lookahead window is complete.
                    case DecodeDirection.Bidirectional:
                        var fwd = _buffer.GetNextDecodeIndex();
                        nextIndex = fwd ?? _buffer.GetPrevDecodeIndex();
                        break;
                }

                // Every index in the window is already decoded, or the playhead is at the edge of
                // the video.
                if (nextIndex == null)
                {
                    Thread.Sleep(5); // Buffer full, check again soon
                    continue;
                }

                // Decode through the frame decoder
                try
                {
                    var videoFrame = _decoder.DecodeFrame(nextIndex.Value);

                    if (videoFrame != null)
                    {
                        // The epoch captured before decoding goes with the frame; if a seek
                        // happened during the decode, the buffer rejects it.
                        var success = _buffer.Enqueue(videoFrame.Value, nextIndex.Value, activeEpoch);

                        // A rejected frame still belongs to the producer, so it must be disposed
                        // here or its native memory leaks.
                        if (!success)
                        {
                            // Epoch mismatch or frame rejected - dispose immediately
                            videoFrame.Value.Dispose();
                            Log.Video.Trace($"VideoDecodeProducer: Frame {nextIndex.Value} rejected (stale or out of range)");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed decode is logged and the loop goes on; with no gap filled, the same
                    // index may be tried again on the next pass.
                    Log.Video.Warn($"VideoDecodeProducer: Failed to decode frame {nextIndex.Value}: {ex.Message}");
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Errors raised while shutting down end the loop quietly; other errors are logged,
                // and a 50 ms pause keeps a repeating fault from spinning.
                if (_isDisposed) break;
                Log.Video.Error(ex, "VideoDecodeProducer: Unexpected error in producer loop");
                Thread.Sleep(50);
            }
        }

        Log.Video.Debug("VideoDecodeProducer: Producer loop ended");
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        // The flag is set before Stop so the loop exits at its next check; the token source and
        // event are disposed only after Stop has waited for the loop.
        _isDisposed = true;

        Stop();

        _cts.Dispose();
        _resumeEvent.Dispose();
    }
}
