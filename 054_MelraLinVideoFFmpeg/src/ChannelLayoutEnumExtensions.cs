/*
 * Converts between FFmpeg's ulong channel-layout masks and ChannelLayoutEnum by plain casts, so
 * enum values must equal FFmpeg's masks; an unknown mask becomes an unnamed enum value rather than
 * an error.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.FFmpeg;

public static class ChannelLayoutEnumExtensions
{
    public static ChannelLayoutEnum FromFFMpeg(this ulong ffmpegFormat)
    {
        return (ChannelLayoutEnum)ffmpegFormat;
    }

    public static ulong GetFFmpegFormat(this ChannelLayoutEnum format)
    {
        return (ulong)format;
    }
}
