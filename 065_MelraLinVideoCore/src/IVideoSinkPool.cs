/*
 * Defines the disposable sink pools that a capture fills. Stop returns the buffered frame
 * references, and the ring buffer's covered time span can be queried. Sub-interfaces add
 * pre-allocated or zero-copy image hand-out, or copying pools sized either by frame count or by
 * duration.
 */
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types;
using MelraLin.Utils.Utils;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core;

public interface IVideoSinkPool : IVideoSink, IDisposable
{
    Task<IRef<IVideoFrame>[]> Stop (IStopConfiguration stopConfiguration,
        CancellationToken ct = default);

    TimeInterval GetRingBufferTimeInterval ();
}

public interface IVideoSinkPoolPreAllocate : IVideoSinkPool
{
    /// <summary>
    /// The images come back through the out array, and the result is an IDisposable the caller
    /// holds alongside them.
    /// </summary>
    IDisposable LockAndPreAllocateBuffers (uint numFrames, NativeImageSize frameSize,
        out Ref<NativeImageBase>[] images);
}

public interface IVideoSinkPoolZeroCopy : IVideoSinkPool
{
    Ref<NativeImageBase> GetEmptyImage (NativeImageSize frameSize);

    void ResizePoolSize (uint numFrames);
}

public interface IVideoSinkPoolCopying : IVideoSinkPool
{
}

public interface IVideoSinkPoolCopyingConstSize : IVideoSinkPoolCopying
{
    void Resize (uint bufferFrames);

    void PreAllocate (NativeImageSize imageSize);
}

public interface IVideoSinkPoolCopyingDurationSize : IVideoSinkPoolCopying
{
    void Resize (TimeSpan maxDuration);
}
