/*
 * Holds a block allocated by FFmpeg's allocator and frees it with av_free when released. It can
 * also grow or shrink the block in place.
 */
using MelraLin.Video.FFmpeg.Interop;
using MelraLin.Win32.InteropHelpers;
using System;
using MelraLin.Utils.Extensions;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegSafeBuffer : SafeBufferReporting
{
    public FFmpegSafeBuffer() : base(true) { }

    /// <summary>
    /// With ownsHandle false the block is not freed by this wrapper when it is released.
    /// </summary>
    public FFmpegSafeBuffer(IntPtr preexistingHandle, bool ownsHandle)
    : base(ownsHandle)
    {
        SetHandle(preexistingHandle);
    }

    protected override unsafe bool ReleaseHandle()
    {
        ffmpeg.av_free(handle.ToPointer());
        return base.ReleaseHandle();
    }

    public unsafe void ReAlloc(ulong newSize)
    {
        // av_realloc may move the block. On failure it returns null and leaves the old block
        // intact, so Dispose frees that old block before the exception is thrown.
        var newHandle = ffmpeg.av_realloc(handle.ToPointer(), newSize);
        if (newHandle == null)
        {
            Dispose();
            throw new OutOfMemoryException("Unable to realloc libavutil buffer").AddData(newSize, nameof(newSize));
        }

        SetHandle(new IntPtr(newHandle));
        // Updates the byte length to the new size so bounds-checked access matches the reallocated
        // block.
        Initialize(newSize);
    }
}
