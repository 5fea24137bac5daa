/*
 * Keeps a frame queue within a span of media time. ReleaseOld drops the oldest frames by however
 * much the queue's current interval exceeds the capacity. Resize empties the queue only when the
 * capacity actually changes.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.Common;

public sealed class DurationSizeStrategy : IPoolSizeStrategyPurging
{
    private readonly IVideoBufferFrameQueue<IVideoFrame> _queue;
    private TimeSpan _queueCapacity;

    public DurationSizeStrategy(IVideoBufferFrameQueue<IVideoFrame> queue)
    {
        _queue = queue;
    }

    public bool IsEmpty()
    {
        lock (_queue)
        {
            return _queue.Count == 0;
        }
    }

    public void ReleaseOld()
    {
        lock (_queue)
        {
            var durationOverCapacity = CalcTimeOverCapacity();
            if (durationOverCapacity > TimeSpan.Zero)
                _queue.DequeueAndDisposeFrames(durationOverCapacity);
        }
    }

    private TimeSpan CalcTimeOverCapacity()
    {
        lock (_queue)
        {
            var interval = _queue.CurrentTimeInterval;
            // Example: a 3 s interval against a 2 s capacity gives 1 s to drop. The lock re-enters
            // when this is called from ReleaseOld.
            return interval.Duration - _queueCapacity;
        }
    }

    public void Resize(TimeSpan maxDuration)
    {
        // Returning early keeps queued frames. The capacity starts at zero, so an initial
        // Resize(TimeSpan.Zero) clears nothing.
        if (_queueCapacity == maxDuration)
            return;

        lock (_queue)
        {
            _queue.Clear();
        }

        _queueCapacity = maxDuration;
    }
}
