/*
 * Translates a DXGI texture format into the matching video pixel format value, covering five
 * formats.
 */
namespace MelraLin.Video.Filtering;

using System;
using MelraLin.Collect.Core.Video;
using SharpDX.DXGI;

public static class VideoPixelFormatExtensions
{
    public static VideoPixelFormatEnum GetVideoPixelFormat(this Format format)
    {
        // Any other format throws ArgumentOutOfRangeException instead of falling back to a default
        // value.
        return format switch
        {
            Format.B8G8R8A8_UNorm => VideoPixelFormatEnum.Bgr32Bit,
            Format.B8G8R8X8_UNorm => VideoPixelFormatEnum.Bgrx32Bit,
            Format.R8G8B8A8_UNorm => VideoPixelFormatEnum.Rgba32Bit,
            Format.NV12 => VideoPixelFormatEnum.Nv12Multiplaned,
            Format.YUY2 => VideoPixelFormatEnum.Yuy2,
            _ => throw new ArgumentOutOfRangeException(nameof(format), format, null),
        };
    }
}
