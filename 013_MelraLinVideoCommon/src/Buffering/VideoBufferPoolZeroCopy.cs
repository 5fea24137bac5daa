using System.Buffers;
using System.Diagnostics.Contracts;
using System.Reactive.Linq;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common.Buffering;

/// <summary>
/// Concrete video buffer pool which allows a user of the pool to acquire a native image buffer from the pool
/// and write directly to it rather than copying between two buffers.
///
/// Does not support key frames. Cannot mix this class with VideoBufferPool.
/// </summary>
public sealed class VideoBufferPoolZeroCopy : VideoBufferPoolBase, IVideoBufferPoolZeroCopy
{
    /// <summary>
    /// Caps the number of queued frames; it is trimmed both before an image is handed out and after
    /// each frame.
    /// </summary>
    private readonly ConstantSizeStrategy _sizeStrategy;
    private readonly NativeImageRefPool _imagePool;
    private bool _isDisposed;

    public VideoBufferPoolZeroCopy(INativeImageAllocator nativeImageAllocator, string name, ISchedulers schedulers) :
        base(nativeImageAllocator, name, schedulers)
    {
        _sizeStrategy = new ConstantSizeStrategy(base.Queue);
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

    public Ref<NativeImage> GetEmptyImage(NativeImageDef frameSize)
    {
        using var scope = SyncRoot.EnterScope();
        CheckDisposed();
        // Old frames are trimmed first so their images can return to the pool before a new one is
        // taken.
        _sizeStrategy.ReleaseOld();
        // The caller writes into this image and later passes it back wrapped in a frame through
        // HandleNewFrame.
        return _imagePool.GetObject(frameSize);
    }


    public void ResizePoolSize(uint numFrames)
    {
        using var scope = SyncRoot.EnterScope();
        CheckDisposed();
        _sizeStrategy.Resize(numFrames);
    }

    protected override FrameHandlingResultEnum HandleNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy = false)
    {
        if (videoFrame == default)
            throw new ArgumentNullException(nameof(videoFrame));

        lock (base.Queue)
        {
            var enqueueResult = base.Queue.Enqueue(videoFrame);
            if (enqueueResult != FrameHandlingResultEnum.None)
                return enqueueResult;
        }

        // notify we have captured a frame
        SendFrameToSinks(videoFrame.Share(), true);

        // Trimming runs under SyncRoot, which serializes it with GetEmptyImage and ResizePoolSize.
        using var scope = SyncRoot.EnterScope();
        _sizeStrategy.ReleaseOld();

        return FrameHandlingResultEnum.None;
    }
}
