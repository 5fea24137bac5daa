/*
 * Maps FFmpeg sample formats to AudioFormatEnum and back, with one case per format in each
 * direction. The ten cases cover five interleaved layouts (unsigned 8-bit, signed 16- and 32-bit,
 * float and double) and their planar counterparts. Any other value throws
 * ArgumentOutOfRangeException, so a caller receiving a decoder's format must handle unsupported
 * ones.
 */
namespace MelraLin.Video.FFmpeg;

using MotionCatalyst.DomainModel.Video;
using global::FFmpeg.AutoGen.Bindings.DllImport;

public static class FFmpegAudioFormatHelper
{
    public static AudioFormatEnum GetFormat(this AVSampleFormat audioFormat)
    {
        // A round trip returns the input for each listed format; for example, AV_SAMPLE_FMT_FLTP
        // becomes Fltp and maps back to AV_SAMPLE_FMT_FLTP, so adding a format means editing both
        // switches.
        return audioFormat switch
        {
            AVSampleFormat.AV_SAMPLE_FMT_U8 => AudioFormatEnum.U8,
            AVSampleFormat.AV_SAMPLE_FMT_S16 => AudioFormatEnum.S16,
            AVSampleFormat.AV_SAMPLE_FMT_S32 => AudioFormatEnum.S32,
            AVSampleFormat.AV_SAMPLE_FMT_FLT => AudioFormatEnum.Flt,
            AVSampleFormat.AV_SAMPLE_FMT_DBL => AudioFormatEnum.Dbl,
            AVSampleFormat.AV_SAMPLE_FMT_U8P => AudioFormatEnum.U8p,
            AVSampleFormat.AV_SAMPLE_FMT_S16P => AudioFormatEnum.S16p,
            AVSampleFormat.AV_SAMPLE_FMT_S32P => AudioFormatEnum.S32p,
            AVSampleFormat.AV_SAMPLE_FMT_FLTP => AudioFormatEnum.Fltp,
            AVSampleFormat.AV_SAMPLE_FMT_DBLP => AudioFormatEnum.Dblp,
            _ => throw new ArgumentOutOfRangeException(nameof(audioFormat), audioFormat, null)
        };
    }

    public static AVSampleFormat GetFFmpegFormat(this AudioFormatEnum audioFormat)
    {
        // An integer cast to AudioFormatEnum that matches no named member falls to the default arm
        // and throws.
        return audioFormat switch
        {
            AudioFormatEnum.U8 => AVSampleFormat.AV_SAMPLE_FMT_U8,
            AudioFormatEnum.S16 => AVSampleFormat.AV_SAMPLE_FMT_S16,
            AudioFormatEnum.S32 => AVSampleFormat.AV_SAMPLE_FMT_S32,
            AudioFormatEnum.Flt => AVSampleFormat.AV_SAMPLE_FMT_FLT,
            AudioFormatEnum.Dbl => AVSampleFormat.AV_SAMPLE_FMT_DBL,
            AudioFormatEnum.U8p => AVSampleFormat.AV_SAMPLE_FMT_U8P,
            AudioFormatEnum.S16p => AVSampleFormat.AV_SAMPLE_FMT_S16P,
            AudioFormatEnum.S32p => AVSampleFormat.AV_SAMPLE_FMT_S32P,
            AudioFormatEnum.Fltp => AVSampleFormat.AV_SAMPLE_FMT_FLTP,
            AudioFormatEnum.Dblp => AVSampleFormat.AV_SAMPLE_FMT_DBLP,
            _ => throw new ArgumentOutOfRangeException(nameof(audioFormat), audioFormat, null)
        };
    }
}
