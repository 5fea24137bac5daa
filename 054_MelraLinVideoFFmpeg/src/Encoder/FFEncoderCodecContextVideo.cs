using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.FFmpeg.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe class FFEncoderCodecContextVideo : FFEncoderCodecContext, IDisposable
{
    /// <summary>
    /// Odd sizes grow by one, e.g. 1921x1081 becomes 1922x1082. Even sizes are unchanged.
    /// </summary>
    /// <summary>
    /// Opens the encoder for one video stream: the input's size rounded up to even, its pixel format
    /// (or the format of the given hardware frames), pixel aspect and colour; the profile's settings
    /// (LoadVideoProfile) and codec parameters, then the extra parameters, which win. Hardware
    /// frames/device contexts are taken as new references. A time base finer than the codec allows
    /// (VideoMaxTimeBase) is reduced to the nearest one it does.
    /// </summary>
    public FFEncoderCodecContextVideo(FFEncoderAVFormatContext outputContext, AVStream* stream, AVCodec* codec,
        ImageMediaType inputMediaType, FFEncoderOptions encoderOptions, AVRational sampleAspectRatio,
        AVBufferRef* hwFramesCtxRef = null, AVBufferRef* hwDeviceCtxRef = null,
        IReadOnlyDictionary<string, string> extraCodecParameters = null)
        : base(stream, codec)
    {
        ArgumentNullException.ThrowIfNull(outputContext);
        ArgumentNullException.ThrowIfNull(inputMediaType);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        var codecName = new string((sbyte*)codec->name);
        var size = RoundUpToEven(inputMediaType.Size);
        ThrowIfFrameBelowHardwareMinimum(codecName, size, encoderOptions.MinimumFrameDimension);
        ThrowIfHardwareContextIsWrongForCodec(codecName, hwDeviceCtxRef != null, hwFramesCtxRef != null, hasHwaccelContext: false);

        _codecContext->width = size.Width;
        _codecContext->height = size.Height;
        _codecContext->sample_aspect_ratio = sampleAspectRatio;
        _codecContext->color_range = (AVColorRange)inputMediaType.ImageFormat.ColorRange;
        _codecContext->colorspace = (AVColorSpace)inputMediaType.ImageFormat.ColorSpace;

        if (hwFramesCtxRef != null)
        {
            var framesContext = (AVHWFramesContext*)hwFramesCtxRef->data;
            _codecContext->pix_fmt = framesContext->format;
            _codecContext->sw_pix_fmt = framesContext->sw_format;
            _codecContext->hw_frames_ctx = ffmpeg.av_buffer_ref(hwFramesCtxRef);
        }
        else
        {
            _codecContext->pix_fmt = FFmpegPixelFormatHelper.GetFFmpegFormat(inputMediaType.ImageFormat.PixelFormat);
        }

        if (hwDeviceCtxRef != null)
        {
            _codecContext->hw_device_ctx = ffmpeg.av_buffer_ref(hwDeviceCtxRef);
        }

        if (encoderOptions.VideoMaxTimeBase is { } maxTimeBase && _codecContext->time_base.den > maxTimeBase)
        {
            int num, den;
            ffmpeg.av_reduce(&num, &den, _codecContext->time_base.num, _codecContext->time_base.den, maxTimeBase);
            _codecContext->time_base = new AVRational { num = num, den = den };
        }

        if (outputContext.OutputFormatIsGlobalHeader)
        {
            _codecContext->flags |= ffmpeg.AV_CODEC_FLAG_GLOBAL_HEADER;
        }

        encoderOptions.LoadVideoProfile?.Invoke(this);

        AVDictionary* options = null;
        try
        {
            foreach (var (key, value) in encoderOptions.VideoCodecParameters)
            {
                FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_dict_set(&options, key, value, 0), "av_dict_set");
            }
            foreach (var (key, value) in extraCodecParameters ?? new Dictionary<string, string>())
            {
                FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_dict_set(&options, key, value, 0), "av_dict_set");
            }

            var ret = ffmpeg.avcodec_open2(_codecContext, codec, &options);
            if (ret < 0)
            {
                var exception = CreateExceptionWithLogEntries(new FFmpegException(ret, "avcodec_open2"));
                if (GetRecentNvencDriverLogs().Any())
                {
                    exception.MarkEncoderFailureReason(EncoderFailureReason.NvencDriverTooOld);
                }
                throw exception;
            }
        }
        finally
        {
            ffmpeg.av_dict_free(&options);
        }
    }

    private static MelraLin.Utils.Types.Size RoundUpToEven(MelraLin.Utils.Types.Size size)
        => new(size.Width + size.Width % 2, size.Height + size.Height % 2);

    /// <summary>
    /// Fail loudly when an NVENC hardware encoder was handed frames below its minimum supported size,
    /// so an unsupported frame is never handed to the driver at all.
    /// </summary>
    internal static void ThrowIfFrameBelowHardwareMinimum(string codecName, MelraLin.Utils.Types.Size frameSize, MelraLin.Utils.Types.Size minimum)
    {
        // Only NVENC codecs are checked. Other encoders pass any size.
        if (!HardwareEncoderCodecs.IsNvenc(codecName))
        {
            return;
        }

        if (!HardwareEncoderCodecs.IsBelowMinimumFrameSize(frameSize, minimum))
        {
            return;
        }

        throw new VideoException($"Frame {frameSize.Width}x{frameSize.Height} is below the minimum frame size {minimum.Width}x{minimum.Height} of encoder '{codecName}'")
            .MarkEncoderFailureReason(EncoderFailureReason.FrameSizeBelowEncoderMinimum);
    }

    /// <summary>
    /// A Quick Sync encoder takes CPU pixels and may not be handed any hardware context.
    /// Any such context reaching a QSV profile means the wrong hardware context
    /// was resolved for the codec, and the QSV open call then fails on it.
    /// </summary>
    internal static void ThrowIfHardwareContextIsWrongForCodec(string codecName, bool hasDeviceContext, bool hasFramesContext, bool hasHwaccelContext)
    {
        if (!HardwareEncoderCodecs.IsQsv(codecName))
        {
            return;
        }

        // Passes only when none of the three contexts is set. Any single one makes it throw.
        if (!hasDeviceContext && !hasFramesContext && !hasHwaccelContext)
        {
            return;
        }

        throw new InvalidOperationException(
            $"Encoder '{codecName}' was given a hardware context the Quick Sync encoder cannot read " +
            $"(hw_device_ctx={hasDeviceContext}, hw_frames_ctx={hasFramesContext}, " +
            $"hwaccel_context={hasHwaccelContext}). Quick Sync profiles take CPU pixels and let " +
            $"FFmpeg open its own Quick Sync session.");
    }

    /// <summary>
    /// The driver's own statement that the installed driver is too old and has capped the
    /// NVENC frame dimensions. Captured from the FFmpeg log so the failure names the cause
    /// instead of reporting only the generic open error that follows it.
    /// </summary>
    internal static IEnumerable<string> GetRecentNvencDriverLogs()
    {
        lock (libavutil.RecentLogEntries)
        {
            // Copied to a list under the lock, so the caller enumerates a snapshot.
            return libavutil.RecentLogEntries.Where(FFmpegLogConditions.IsNvencDriverTooOld).ToList();
        }
    }
}
