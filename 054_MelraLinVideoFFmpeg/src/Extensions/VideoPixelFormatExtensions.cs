/*
 * Converts a video pixel format to its FFmpeg equivalent and asks FFmpeg how much the chroma
 * planes are subsampled.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.FFmpeg.Interop;

namespace MelraLin.Video.FFmpeg.Extensions;

public static class VideoPixelFormatExtensions
{
    public struct PixFmtInfo
    {
        public int ShiftVertical { get; set; }
        public int ShiftHorizontal { get; set; }
    }

    public static unsafe PixFmtInfo GetPixFmtInfo(this VideoPixelFormatEnum pixelFormat)
    {
        var ffmpegPixFmt = pixelFormat.GetFFmpegFormat();
        int shiftHorizontalLocal, shiftVerticalLocal;
        // The outputs are log2 shifts. For a 4:2:0 format both are 1, so a 640x480 frame has
        // 320x240 chroma planes.
        ffmpeg.av_pix_fmt_get_chroma_sub_sample(ffmpegPixFmt, &shiftHorizontalLocal, &shiftVerticalLocal);
        return new PixFmtInfo { ShiftHorizontal = shiftHorizontalLocal, ShiftVertical = shiftVerticalLocal };
    }
}
