/*
 * Converts audio frames between two media types with a libswresample context, which is set up once
 * from the source and destination channel layout, sample rate and sample format. Resample converts
 * one frame into a newly allocated frame and moves its pts into a time base of one over the
 * destination sample rate. The channel layouts are kept as fields because they are copied into
 * every output frame and must be released on Dispose.
 */
using System;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.FFmpeg.Utils;

namespace MelraLin.Video.FFmpeg.Encoder;

internal sealed unsafe class SwrResampler : IDisposable
{
    private readonly MotionCatalyst.DomainModel.Video.AudioMediaType _dstMediaType;

    private bool _isDisposed;
    /// <summary>
    /// Owned by this object; swr_free in Dispose frees it and sets the field to null.
    /// </summary>
    private SwrContext* _swrCtx;
    /// <summary>
    /// Built from the media type's channel mask; released with av_channel_layout_uninit in Dispose.
    /// </summary>
    private AVChannelLayout _inChannelLayout;
    private AVChannelLayout _outChannelLayout;

    public SwrResampler(MotionCatalyst.DomainModel.Video.AudioMediaType srcMediaType, MotionCatalyst.DomainModel.Video.AudioMediaType dstMediaType)
    {
        ArgumentNullException.ThrowIfNull(srcMediaType);

        _dstMediaType = dstMediaType ?? throw new ArgumentNullException(nameof(dstMediaType));

        _swrCtx = ffmpeg.swr_alloc();

        _inChannelLayout = default;
        // Fixing is needed to take the address of a field of a class, which the garbage collector
        // can move.
        fixed (AVChannelLayout* inChl = &_inChannelLayout)
        {
            ffmpeg.av_channel_layout_from_mask(inChl, (ulong)srcMediaType.ChannelLayout);
            ffmpeg.av_opt_set_chlayout(_swrCtx, "in_chlayout", inChl, 0);
        }
        ffmpeg.av_opt_set_int(_swrCtx, "in_sample_rate", srcMediaType.SampleRate, 0);
        ffmpeg.av_opt_set_sample_fmt(_swrCtx, "in_sample_fmt", srcMediaType.AudioFormat.GetFFmpegFormat(), 0);

        _outChannelLayout = default;
        fixed (AVChannelLayout* outChl = &_outChannelLayout)
        {
            ffmpeg.av_channel_layout_from_mask(outChl, (ulong)dstMediaType.ChannelLayout);
            ffmpeg.av_opt_set_chlayout(_swrCtx, "out_chlayout", outChl, 0);
        }
        ffmpeg.av_opt_set_int(_swrCtx, "out_sample_rate", dstMediaType.SampleRate, 0);
        ffmpeg.av_opt_set_sample_fmt(_swrCtx, "out_sample_fmt", dstMediaType.AudioFormat.GetFFmpegFormat(), 0);

        // The options are checked together only here, so an unsupported combination shows up as an
        // exception from the constructor.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.swr_init(_swrCtx), "swr_init");
    }
    public void Dispose()
    {
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Native memory is released only when isDisposing is true; a call from the finalizer only
    /// marks the object as disposed.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                // swr_close comes before swr_free, which frees the context and sets _swrCtx to
                // null.
                ffmpeg.swr_close(_swrCtx);
                fixed (SwrContext** swrCtx = &_swrCtx)
                    ffmpeg.swr_free(swrCtx);

                fixed (AVChannelLayout* inChl = &_inChannelLayout)
                fixed (AVChannelLayout* outChl = &_outChannelLayout)
                {
                    ffmpeg.av_channel_layout_uninit(inChl);
                    ffmpeg.av_channel_layout_uninit(outChl);
                }
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    ~SwrResampler()
    {
        Dispose(false);
    }

    /// <summary>
    /// Converts one frame to the destination format, rate and channel layout (the resampler may hold
    /// back samples for the next call). The pts moves from srcTimeBase to 1/destination sample rate.
    /// </summary>
    public AVFrameWrapper Resample(AVFrame* srcFrame, AVRational srcTimeBase)
    {
        if (srcFrame == null)
        {
            throw new ArgumentNullException(nameof(srcFrame));
        }

        var resampled = new AVFrameWrapper();
        try
        {
            var dstFrame = resampled.AVFrame;
            // Rate, format and layout must be set on the output frame before swr_convert_frame,
            // which converts into whatever the frame describes.
            dstFrame->sample_rate = _dstMediaType.SampleRate;
            dstFrame->format = (int)_dstMediaType.AudioFormat.GetFFmpegFormat();
            fixed (AVChannelLayout* outChl = &_outChannelLayout)
            {
                FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_channel_layout_copy(&dstFrame->ch_layout, outChl), "av_channel_layout_copy");
            }

            // With no buffers in the output frame, swr_convert_frame allocates them for the converted samples.
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.swr_convert_frame(_swrCtx, dstFrame, srcFrame), "swr_convert_frame");

            // For example, pts 3000 in a 1/48000 source time base becomes 2756 at a 44100 Hz
            // destination (2756.25 rounded).
            dstFrame->pts = srcFrame->pts == ffmpeg.AV_NOPTS_VALUE
                ? ffmpeg.AV_NOPTS_VALUE
                : ffmpeg.av_rescale_q(srcFrame->pts, srcTimeBase, new AVRational { num = 1, den = _dstMediaType.SampleRate });
            return resampled;
        }
        catch
        {
            // Frees the partly filled frame before the exception is passed on, so a failed call
            // hands nothing to the caller.
            resampled.Dispose();
            throw;
        }
    }
}
