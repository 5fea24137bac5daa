using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.FFmpeg.Encoder.Profiles;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe class FFEncoderCodecContextAudio : FFEncoderCodecContext
{
    private bool _disposed;
    private SwrResamplerFifoBuffer? _resamplerFifoBuffer;

    /// <summary>
    /// The resampler buffer is released only on explicit dispose. The base always frees the codec
    /// context, even if that release throws.
    /// </summary>
    /// <summary>
    /// Opens the encoder for one audio stream with the sample format, rate and channel layout of the
    /// given media type (callers hand in audio in a format the profile accepts, AcceptedAudioFormat),
    /// the profile's audio bit rate and a time base of one sample.
    /// </summary>
    public FFEncoderCodecContextAudio(FFEncoderAVFormatContext outputContext, AVStream* stream, AVCodec* codec,
        MotionCatalyst.DomainModel.Video.AudioMediaType audioMediaType, FFEncoderOptions encoderOptions)
        : base(stream, codec)
    {
        ArgumentNullException.ThrowIfNull(outputContext);
        ArgumentNullException.ThrowIfNull(audioMediaType);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        _codecContext->sample_fmt = audioMediaType.AudioFormat.GetFFmpegFormat();
        _codecContext->sample_rate = audioMediaType.SampleRate;
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_channel_layout_from_mask(&_codecContext->ch_layout, (ulong)audioMediaType.ChannelLayout), "av_channel_layout_from_mask");
        _codecContext->bit_rate = encoderOptions.AudioBitRate;
        _codecContext->time_base = new AVRational { num = 1, den = audioMediaType.SampleRate };

        if (outputContext.OutputFormatIsGlobalHeader)
        {
            _codecContext->flags |= ffmpeg.AV_CODEC_FLAG_GLOBAL_HEADER;
        }

        var ret = ffmpeg.avcodec_open2(_codecContext, codec, null);
        if (ret < 0)
        {
            throw CreateExceptionWithLogEntries(new FFmpegException(ret, "avcodec_open2"));
        }
    }

    protected override void Dispose(bool isDisposing)
    {
        try
        {
            if (!_disposed)
            {
                if (isDisposing)
                {
                    _resamplerFifoBuffer?.Dispose();
                    _resamplerFifoBuffer = null;
                }
            }
        }
        finally
        {
            base.Dispose(isDisposing);
            _disposed = true;
        }
    }

}
