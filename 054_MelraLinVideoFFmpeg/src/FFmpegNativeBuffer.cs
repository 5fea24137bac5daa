/*
 * Wraps a block from av_malloc as a NativeBuffer that owns its handle, so the same block is
 * released through av_free in ReleaseHandle.
 */
using System;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Native memory buffer allocated with ffmpeg's av_malloc and released with av_free.
/// </summary>
public sealed class FFmpegNativeBuffer : NativeBuffer
{
    public FFmpegNativeBuffer(nuint size)
        : base(AllocateMemory(size), (ulong)size, ownsHandle: true)
    {
    }

    private static unsafe IntPtr AllocateMemory(nuint size)
    {
        var ptr = ffmpeg.av_malloc(size);
        // av_malloc may return null for a zero-byte request, so null only counts as failure when
        // bytes were actually asked for.
        if ((IntPtr)ptr == IntPtr.Zero && size != UIntPtr.Zero)
        {
            throw new FFmpegAllocationException($"Failed to allocate {size} bytes using av_malloc");
        }

        return (IntPtr)ptr;
    }

    protected override unsafe bool ReleaseHandle()
    {
        ffmpeg.av_free((void*)handle);
        return true;
    }
}
