/*
 * Wraps the AVRational time base of a stream, built from either a fixed or a variable frame rate.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Interop;

namespace MelraLin.Video.Encoding;

public sealed class TimeBaseConfig
{
    TimeBaseConfig(AVRational timeBase)
    {
        TimeBase = timeBase;
    }

    public AVRational TimeBase { get; }

    /// <summary>
    /// 29.97 fps rounds to 30.0 and gives about 1/30, and av_d2q keeps numerator and denominator
    /// within 1,000,000.
    /// </summary>
    public static TimeBaseConfig ForFixedFrameRate(double frameRate) =>
        new(ffmpeg.av_d2q(1 / Math.Round(frameRate, 1), 1_000_000));

    public static TimeBaseConfig ForVariableFrameRate() => new(libavutil.AV_TIME_BASE_Q);
}
