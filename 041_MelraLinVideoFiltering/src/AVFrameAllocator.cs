/*
 * Allocates and frees native FFmpeg frames through one shared instance; av_frame_free takes the
 * pointer's address and also sets it to null.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;

namespace MelraLin.Video.Filtering;

internal sealed unsafe class AVFrameAllocator : IAVFrameAllocator
{
    public static readonly AVFrameAllocator Instance = new();
    public AVFrame* Alloc()
    {
        return av_frame_alloc();
    }

    public void Free(AVFrame** frame)
    {
        av_frame_free(frame);
    }
}
