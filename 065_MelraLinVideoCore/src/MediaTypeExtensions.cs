/*
 * Decides whether an image media type carries full-range samples: the packed RGB and BGR pixel
 * formats always count as full range, and other formats follow their declared color range.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Core;

public static class MediaTypeExtensions
{
    public static bool IsFullRange(this ImageMediaType mediaType)
    {
        var pixel = mediaType.ImageFormat.PixelFormat;
        if (pixel is ImagePixelFormatEnum.RGB24 or ImagePixelFormatEnum.BGR24 or ImagePixelFormatEnum.BGRA32 or ImagePixelFormatEnum.RGBA32)
        {
            return true;
        }

        // Unknown range is treated as full; enum values not listed here throw.
        return mediaType.ImageFormat.ColorRange switch
        {
            ColorRange.Unknown => true,
            ColorRange.LimitedRange => false,
            ColorRange.FullRange => true,
            _ => throw new ArgumentOutOfRangeException(),
        };
    }
}
