/*
 * Hands out a set of pooled images for the caller to fill, then enqueues the frames it receives
 * without copying them. After sending a shared reference to the sinks, it trims the queue to the
 * frame count given at the last lock. LockAndPreAllocateBuffers sets that count, and disposing its
 * result unlocks the pool so it can be locked again. Until the first lock the count is zero, so
 * every frame is dropped right after the sinks get it.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using System.Reactive.Disposables;

namespace MelraLin.Video.Common.Buffering;

/// <summary>
/// Concrete video buffer pool which copies incoming frames into pre-allocated buffers
/// of configurable size.
/// </summary>
public sealed class VideoBufferPoolPreAllocated : VideoBufferPoolBase, IVideoBufferPoolPreAllocate
{
    /// <summary>
    /// Set by a lock and cleared only through the disposable it returns; while set, a second lock
    /// throws.
    /// </summary>
    private bool _locked;
    /// <summary>
    /// Kept after unlock, so trimming continues at the last locked count.
    /// </summary>
    private uint _size;
    private readonly NativeImageRefPool _imagePool;
    private bool _isDisposed;

    public VideoBufferPoolPreAllocated(INativeImageAllocator nativeImageAllocator, string name, ISchedulers schedulers) :
        base(nativeImageAllocator, name, schedulers)
    {
        _imagePool = new NativeImageRefPool(nativeImageAllocator, false);
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _imagePool.Dispose();
        }
        finally
        {

            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Unlocks the buffers
    ///
    /// Sets the pool to the empty state but allows it to be reused
    /// </summary>
    private void Unlock()
    {
        // Only clears the flag; it neither returns the images nor resets _size, and it throws if
        // the pool is already disposed.
        using var scope = SyncRoot.EnterScope();
        CheckDisposed();
        _locked = false;
    }

    public IDisposable LockAndPreAllocateBuffers(uint numFrames, ImageMediaType mediaType, NativeImageSize imageSize, out Ref<NativeImage>[] images)
    {
        using var scope = SyncRoot.EnterScope();
        CheckDisposed();
        CheckLocked();
        _size = numFrames;
        _locked = true;
        var imageDef = new NativeImageDef(mediaType, imageSize);

        // Every element is drawn from the pool with the same definition, and the caller owns the
        // references in the array.
        images = new Ref<NativeImage>[_size];
        for (var index = 0; index < _size; index++)
        {
            var image = _imagePool.GetObject(imageDef);
            images[index] = image;
        }
        return Disposable.Create(Unlock);
    }

    protected override FrameHandlingResultEnum HandleNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy = false)
    {
        // A default Ref is rejected before the queue is touched.
        if (videoFrame == default) throw new ArgumentNullException(nameof(videoFrame));
        lock (Queue)
        {
            // The queue takes the caller's reference itself, and the sinks receive a separate
            // share.
            var enqueueResult = Queue.Enqueue(videoFrame);
            if (enqueueResult != FrameHandlingResultEnum.None)
                return enqueueResult;
        }


        // notify interested object we have captured a frame
        SendFrameToSinks(videoFrame.Share(), true);

        // Discard from time queue; so queue size remains constant
        lock (Queue)
        {
            // With _size 3 and five queued frames, the two oldest frames are dequeued and
            // disposed.
            var toRemove = Queue.Count - _size;
            if (toRemove > 0)
                Queue.DequeueAndDisposeFrames(toRemove);
        }

        return FrameHandlingResultEnum.None;
    }

    private void CheckLocked()
    {
        if (_locked) throw new InvalidOperationException("VideoBufferPoolBase is locked");
    }
}
