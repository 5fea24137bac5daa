/*
 * Copies each incoming frame into a pooled buffer, enqueues that copy, hands a shared reference to
 * the sinks, and then lets the size strategy drop old frames. MJPEG frames that carry a compressed
 * image are copied into the compressed-image pool, and all other frames into the bitmap pool. The
 * caller's frame reference is always disposed, so the queue and sinks only ever hold pooled
 * copies. Derived constructors must assign _sizeStrategy, because HandleNewFrame dereferences it
 * without a check.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Common.Buffering;

/// <summary>
/// Base class for video frame buffer pools that copy incoming frames into pooled buffers.
/// </summary>
public abstract class VideoBufferPoolCopying : VideoBufferPoolBase, IVideoBufferPoolCopying
{
    /// <summary>
    /// Assigned by each derived constructor; ReleaseOld is called on it after every frame the queue
    /// accepts.
    /// </summary>
    protected IPoolSizeStrategyPurging? _sizeStrategy;

    private readonly NativeImageRefPool _imagePoolBitmap;
    private bool _isDisposed;
    private readonly NativeImageCompressedRefPool _imagePoolCompressed;

    protected VideoBufferPoolCopying(INativeImageAllocator nativeImageAllocator, INativeCompressedImageAllocator allocator, string name, ISchedulers schedulers) : base(nativeImageAllocator, name, schedulers)
    {
        ArgumentNullException.ThrowIfNull(nativeImageAllocator);
        _imagePoolBitmap = new NativeImageRefPool(nativeImageAllocator, false);
        _imagePoolCompressed = new NativeImageCompressedRefPool(allocator, false);
    }


    /// <summary>
    /// The pools are disposed first; the finally block still disposes the base if pool disposal
    /// throws, and the flag turns repeated calls into no-ops.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _imagePoolBitmap.Dispose();
            _imagePoolCompressed.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The using block disposes the caller's reference on every path, including early returns and
    /// exceptions. The local copy reference is released at the end of its scope, so the queue and
    /// sinks keep the copy alive through their own shares.
    /// </summary>
    protected override FrameHandlingResultEnum HandleNewFrame(Ref<IVideoFrame> videoFrameRef, bool canDelayCopy = false)
    {
        using (videoFrameRef)
        {
            CheckDisposed();
            using var copy = AllocateCopy(videoFrameRef);

            lock (Queue)
            {
                var enqueueResult = Queue.Enqueue(copy.Share());
                // A refused enqueue returns at once, skipping both the sinks and the size
                // strategy.
                if (enqueueResult != FrameHandlingResultEnum.None)
                    return enqueueResult;
            }

            // notify interested object we have captured a frame
            SendFrameToSinks(copy.Share(), true);
        }

        // Runs outside the queue lock, after the incoming reference has been released.
        _sizeStrategy!.ReleaseOld();
        return FrameHandlingResultEnum.None;
    }

    /// <summary>
    /// Pre-allocates the capacity and reserves the buffers
    ///
    /// Safe to call before starting to capture
    /// </summary>
    public void PreAllocate(int count, NativeImageDef imageDef)
    {
        // Takes the queue lock so buffers are not reserved while HandleNewFrame is enqueueing.
        lock (Queue)
            _imagePoolBitmap.PreAllocate(count, imageDef);
    }


    private Ref<IVideoFrame> AllocateCopy(Ref<IVideoFrame> videoFrame)
    {
        Ref<NativeImage> GetImage()
        {
            // Both conditions are required; an MJPEG frame whose image is not a
            // NativeCompressedImage goes to the bitmap pool instead.
            if (videoFrame.Value.MediaType.ImageFormat.PixelFormat == ImagePixelFormatEnum.MJPEG &&
                videoFrame.Value.Image is NativeCompressedImage compressedImageFrame)
                return _imagePoolCompressed.GetObject(new NativeCompressedImageDef(compressedImageFrame.MediaType, compressedImageFrame.CompressedSize));
            return _imagePoolBitmap.GetObject(videoFrame.Value.Image);
        }
        
        var image = GetImage();
        try
        {
            // Sanity check: src and dst sizes should be identical
            if (videoFrame.Value.Image.MediaType.Size != image.Value.MediaType.Size)
            {
                Log.Video.Error($"AllocateCopy SIZE MISMATCH: src={videoFrame.Value.Image.MediaType.Size}, dst={image.Value.MediaType.Size}, srcNativeSize={videoFrame.Value.Image.Size}, dstNativeSize={image.Value.Size}");
            }
            NativeImageAllocator.CopyImage(videoFrame.Value.Image, image.Value);
        }
        catch
        {
            // Returns the pooled buffer before rethrowing, so a failed copy does not hold it.
            image.Dispose();
            throw;
        }

        // The new frame keeps the source timing, transforms and interlacing, and Own gives the
        // caller the only reference.
        return new VideoFrame(
            image,
            videoFrame.Value.MediaTimeStart,
            videoFrame.Value.MediaTimeEnd,
            videoFrame.Value.ProcessingTransforms,
            videoFrame.Value.Interlaced).Own<IVideoFrame>();
    }
}
