/*
 * Reads a pixel format's chroma subsampling from FFmpeg as log2 shifts. For 4:2:0 both shifts are
 * 1, so a 1920-wide image has 960-wide chroma planes.
 */
using FFmpeg.AutoGen.Bindings.DllImport;

using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;

namespace MelraLin.Video.FFmpeg.Extensions;

public static class ImagePixelFormatExtensions
{

    public static unsafe PixFmtInfo GetPixFmtInfo(this ImagePixelFormatEnum pixelFormat)
    {
        int shiftVertical, shiftHorizontal;
        // FFmpeg returns the horizontal shift first, while PixFmtInfo takes the vertical shift
        // first.
        ffmpeg.av_pix_fmt_get_chroma_sub_sample(pixelFormat.GetFFmpegFormat(), &shiftHorizontal, &shiftVertical);
        return new PixFmtInfo(shiftVertical, shiftHorizontal);
    }

    public record struct PixFmtInfo(int ShiftVertical, int ShiftHorizontal);
}
