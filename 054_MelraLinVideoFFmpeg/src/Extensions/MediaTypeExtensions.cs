/*
 * Gets the chroma subsampling shifts of an image media type's pixel format through the same FFmpeg
 * call used for bare pixel formats.
 */
using FFmpeg.AutoGen.Bindings.DllImport;

using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg.Extensions;

public static class MediaTypeExtensions
{
    public static unsafe ImagePixelFormatExtensions.PixFmtInfo GetPixFmtInfo(this ImageMediaType inputMediaType)
    {


        int shiftVertical, shiftHorizontal;
        // Output order is horizontal then vertical, and the arguments are swapped into the
        // record's vertical-first order.
        ffmpeg.av_pix_fmt_get_chroma_sub_sample(inputMediaType.ImageFormat.PixelFormat.GetFFmpegFormat(),
            &shiftHorizontal, &shiftVertical);
        return new ImagePixelFormatExtensions.PixFmtInfo(shiftVertical, shiftHorizontal);
    }
}
