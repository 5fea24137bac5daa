/*
 * Allocates an FFmpeg output format context for a file and holds it. The muxer is chosen from the
 * container format, which is guessed from the extension when none is given. Muxer options are
 * exposed as properties, and packet writes, flush and trailer are wrapped so that FFmpeg errors
 * become exceptions.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe partial class FFEncoderAVFormatContext : IDisposable
{
    public FFEncoderAVFormatContext(FileInfo filename, VideoFileContainerFormat? fileContainerFormat = null)
    {
        // When the extension is not recognised, GetValueOrDefault gives the enum's default value
        // instead of null.
        fileContainerFormat ??= VideoFileContainerFormatHelper.GuessFileContainerFromExtension(filename.Extension).GetValueOrDefault();
        FileName = filename.Name;
        var formatName = GetFFmpegFormatName(fileContainerFormat.Value);
        // Failure is judged by the null context, and ret supplies the error code for the
        // exception.
        int ret = ffmpeg.avformat_alloc_output_context2(ref _avFormatContext, null, formatName, filename.FullName);
        if (_avFormatContext == null)
        {
            throw new FFmpegException(ret, "avformat_alloc_output_context2");
        }
    }


    private string GetFFmpegFormatName(VideoFileContainerFormat format)
    {
        return format switch
        {
            VideoFileContainerFormat.Avi => "avi",
            VideoFileContainerFormat.Mp4 => "mp4",
            VideoFileContainerFormat.Matroska => "matroska",
            VideoFileContainerFormat.Y4m => "yuv4mpegpipe",
            VideoFileContainerFormat.Nut => "nut",
            _ => throw new ArgumentOutOfRangeException(nameof(format))
        };
    }



    ~FFEncoderAVFormatContext()
    {
        Dispose(false);
    }

    public string FileName { get; }
    public AVFormatContext* Context => _avFormatContext;
    public TimeSpan MaxInterleaveDelta
    {
        get
        {
            long value = 0;
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_opt_get_int(this.Context, "max_interleave_delta", 0, &value));
            // FFmpeg holds this option in microseconds, and one microsecond is 10 TimeSpan ticks.
            // For example, 2,000,000 µs becomes 20,000,000 ticks, which is 2 s; the setter divides
            // by 10 to go back.
            return TimeSpan.FromTicks(value * 10);
        }

        set => FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_opt_set_int(this.Context, "max_interleave_delta", value.Ticks / 10, 0));
    }

    public bool AllowRawVfw
    {
        set => FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_opt_set_int(this.Context, "allow_raw_vfw", value ? 1 : 0, 0));
    }

    /// <summary>
    /// Encoders check this and then set AV_CODEC_FLAG_GLOBAL_HEADER, so that codec headers go into
    /// the container header.
    /// </summary>
    public bool OutputFormatIsGlobalHeader => ((_avFormatContext->oformat->flags) & ffmpeg.AVFMT_GLOBALHEADER) != 0;

    public bool OutputFormatAllowsEqualDts => ((_avFormatContext->oformat->flags) & ffmpeg.AVFMT_TS_NONSTRICT) != 0;

    private AVFormatContext* _avFormatContext;
    private bool _disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Flush()
    {
        // A null packet makes av_interleaved_write_frame flush the packets it has queued for
        // interleaving.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_interleaved_write_frame(_avFormatContext, null), "av_interleaved_write_frame");
    }

    public void InterleavedWritePacket(AVPacket* pkt)
    {
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_interleaved_write_frame(_avFormatContext, pkt), "av_interleaved_write_frame");
    }

    public void WriteTrailer()
    {
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_write_trailer(_avFormatContext));
    }
}
