/*
 * Owns a libavutil-allocated memory block: releasing the handle frees it with av_free, and ReAlloc
 * resizes it or disposes it on failure.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Win32.InteropHelpers;
using System;
using System.Security.Permissions;
using FFmpeg;

namespace MelraLin.Video.FFmpeg.Interop;

[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
public sealed class FFmpegBufferHandle : SafeBufferReporting
{
    /// <summary>
    /// A parameterless constructor lets the interop marshaller create owning handles for returned
    /// pointers.
    /// </summary>
    private FFmpegBufferHandle()
        : base(true)
    {
    }

    public FFmpegBufferHandle(nint preexistingHandle, bool ownsHandle)
        : base(ownsHandle)
    {
        SetHandle(preexistingHandle);
    }

    protected unsafe override bool ReleaseHandle()
    {
        libavutil.av_free((void*)handle);

        return base.ReleaseHandle();
    }

    public unsafe void ReAlloc(ulong newSize)
    {
        var buffer = libavutil.av_realloc((void*)handle, (nuint)newSize);
        if (buffer == null)
        {
            // A failed realloc leaves the old block valid, so disposing frees it before throwing
            // with the requested size attached.
            Dispose();

            throw new OutOfMemoryException("Unable to realloc libavutil buffer").AddVar(() => newSize);
        }

        SetHandle((nint)buffer);
        Initialize(newSize);
    }
}
