/*
 * Copying pool that limits the buffered frames by duration through DurationSizeStrategy, with the
 * limit changeable at runtime.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Common.Buffering;

public sealed class VideoBufferPoolCopyingDurationSize : VideoBufferPoolCopying, IVideoBufferPoolCopyingDurationSize
{
    private readonly DurationSizeStrategy _sizeStrategyDuration;

    public VideoBufferPoolCopyingDurationSize(INativeImageAllocator nativeImageAllocator, INativeCompressedImageAllocator allocator, string name, ISchedulers schedulers) :
        base(nativeImageAllocator, allocator, name, schedulers)
    {
        // Stored in the base field so HandleNewFrame trims by duration, and in a typed field so
        // Resize can reach it.
        _sizeStrategy = _sizeStrategyDuration = new DurationSizeStrategy(Queue);
    }

    /// <summary>
    /// Changes the strategy to the specified duration
    /// </summary>
    public void Resize(TimeSpan maxDuration)
    {
        // Serialised on SyncRoot and rejected after disposal, like the other pool operations.
        using var scope = SyncRoot.EnterScope();
        CheckDisposed();
        Log.Video.Info($"Resizing to {maxDuration}");
        _sizeStrategyDuration.Resize(maxDuration);
    }

}
