/*
 * Wraps one shared memory section as a native image. The constructor asks FFmpeg for the byte size
 * of one frame in the media type's pixel format and allocates a section of exactly that size. It
 * then splits the section's buffer into per-plane buffers and line sizes, which GetBuffer and
 * GetLineSize index.
 */
using System;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;

namespace MelraLin.Video.GUI.WPF.InteropBitmap;

internal sealed class NativeImageMemorySection : NativeImage
{
    private readonly NativeBuffer[] _buffers;
    private readonly int[] _lineSizes;
    private bool _isDisposed;

    public NativeImageMemorySection(ImageMediaType mediaType, int align)
    {
        MediaType = mediaType;

        // With align 32, a 1920x1080 frame at 6 bytes per pixel has rows of 11520 bytes, already a
        // multiple of 32, so size is 11520 * 1080 = 12,441,600.
        var size = ffmpeg.av_image_get_buffer_size(
            FFmpegPixelFormatHelper.GetFFmpegFormat(mediaType.ImageFormat.PixelFormat),
            mediaType.Size.Width,
            mediaType.Size.Height,
            align);

        MemorySection = new SharedMemoryFile((uint)size);
        Size = new NativeImageSize(mediaType.Size, mediaType.ImageFormat.PixelFormat, align);
        FFNativeImageHelper.FillDataAndLineSizes(MemorySection.Buffer, Size, out _buffers, out _lineSizes);
    }

    public override ImageMediaType MediaType { get; }

    public override NativeImageSize Size { get; }

    public override bool IsDisposed => _isDisposed;

    public override int Length => _buffers.Length;

    public SharedMemoryFile MemorySection { get; }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Plane buffers are released before the section whose memory they were filled from.
            foreach (var buffer in _buffers)
                buffer?.Dispose();

            MemorySection.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override NativeBuffer GetBuffer(int index)
        => _buffers[index];

    public override int GetLineSize(int index)
        => _lineSizes[index];
}
