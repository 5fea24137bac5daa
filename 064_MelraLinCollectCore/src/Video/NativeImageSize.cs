/*
 * Pairs an image size and pixel format with a row alignment, 32 unless given, optionally taken
 * from a media type.
 */
using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core.Video;

/// <summary>
///     native compatible structure for ffmpeg
/// </summary>
public readonly record struct NativeImageSize(Size Size, VideoPixelFormatEnum PixelFormat, int Align = 32)
{
    public NativeImageSize(VideoMediaType mediaType, int align) : this(mediaType.Size,
        mediaType.VideoFormat.PixelFormat, align)
    {
    }
}
