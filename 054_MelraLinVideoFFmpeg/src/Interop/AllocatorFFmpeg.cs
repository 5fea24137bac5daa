/*
 * Supplies the base allocator with libavutil-allocated buffers wrapped in handles that free them
 * with av_free.
 */
using FFmpeg;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Utilities;

namespace MelraLin.Video.FFmpeg.Interop;

public class AllocatorFFmpeg : BaseAllocator<FFmpegBufferHandle>
{
    public AllocatorFFmpeg()
    {
    }

    protected override FFmpegBufferHandle InternalAlloc(ulong size)
    {
        FFmpegBufferHandle result = libavutil.av_malloc_safe((nuint)size);
        // Records the requested size on the handle so its length matches the allocation.
        result.Initialize(size);

        return result;
    }
}
