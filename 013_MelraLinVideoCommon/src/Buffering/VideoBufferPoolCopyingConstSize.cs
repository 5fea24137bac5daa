/*
 * Copying pool that keeps a fixed number of frames through ConstantSizeStrategy, with the count
 * changeable at runtime and buffers reservable up front.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Common.Buffering;

public sealed class VideoBufferPoolCopyingConstSize : VideoBufferPoolCopying, IVideoBufferPoolCopyingConstSize
{
    private readonly ConstantSizeStrategy _sizeStrategyConstSize;

    public VideoBufferPoolCopyingConstSize(INativeImageAllocator nativeImageAllocator, INativeCompressedImageAllocator allocator, string name, ISchedulers schedulers) :
        base(nativeImageAllocator, allocator, name, schedulers)
    {
        // One instance serves both as the base strategy that trims after each frame and as the
        // typed field used by Resize and PreAllocate.
        _sizeStrategy = _sizeStrategyConstSize = new ConstantSizeStrategy(Queue);
    }

    /// <summary>
    /// Changes the capacity
    /// Capacity set to bufferFrames.
    /// </summary>
    public void Resize(uint bufferFrames)
    {
        using var scope = SyncRoot.EnterScope();
        CheckDisposed();
        Log.Video.Info($"Resizing Capacity to {bufferFrames} frames");
        _sizeStrategyConstSize.Resize(bufferFrames);
    }

    public void PreAllocate(NativeImageDef imageSize)
    {
        using var scope = SyncRoot.EnterScope();
        // Reserves as many bitmap buffers as the current size, so call it after Resize; for
        // example, Resize(10) followed by this call reserves 10.
        PreAllocate((int)_sizeStrategyConstSize.Size, imageSize);
    }
}
