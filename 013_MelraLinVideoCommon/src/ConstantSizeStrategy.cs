/*
 * Keeps a frame queue at a fixed frame count. Resize empties the queue and sets the limit, and
 * ReleaseOld disposes the oldest frames above it, always while holding a lock on the queue itself.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.Common;

public sealed class ConstantSizeStrategy : IPoolSizeStrategyConstantSize
{
    private readonly IVideoBufferFrameQueue<IVideoFrame> _queue;

    public ConstantSizeStrategy(IVideoBufferFrameQueue<IVideoFrame> queue)
    {
        _queue = queue;
    }

    public uint Size { get; private set; }

    public void Resize(uint bufferFrames)
    {
        lock (_queue)
        {
            _queue.Clear();
        }

        Size = bufferFrames;
    }

    public void ReleaseOld()
    {
        lock (_queue)
        {
            // Example: 12 queued with Size 10 disposes 2 frames. Before any Resize, Size is 0, so
            // every queued frame goes.
            var framesOverCapacity = _queue.Count - Size; // could be negative
            if (framesOverCapacity > 0)
                _queue.DequeueAndDisposeFrames(framesOverCapacity);
        }
    }

    public bool IsEmpty()
    {
        lock (_queue)
        {
            return _queue.Count == 0;
        }
    }
}
