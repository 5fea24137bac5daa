using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.FFmpeg.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg.Encoder;

/// <summary>
/// Wraps one encoder context for one stream. Frames go in through Send and packets come out through
/// Receive.
/// </summary>
public unsafe class FFEncoderCodecContext
{
    public FFEncoderCodecContext(AVStream* avStream, AVCodec* codec)
    {
        if (avStream == null)
        {
            throw new ArgumentNullException(nameof(avStream));
        }

        if (codec == null)
        {
            throw new ArgumentNullException(nameof(codec));
        }

        _codec = codec;
        _codecContext = ffmpeg.avcodec_alloc_context3(_codec);
        if (_codecContext == null)
            throw new FFmpegAllocationException(nameof(ffmpeg.avcodec_alloc_context3));

        _codecContext->time_base = avStream->time_base;

        // we need to force a framerate value since QSV codec uses this as the base timebase for input frames
        // if we get it wrong will get an error 
        // debug: [hevc_qsv @ 00000296133352c0] Invalid pts (2051) <= last (2051)
        // Error while opening encoder

        var qsvRequiredFrameRate = new AVRational() { num = 1, den = 100 };
        // av_cmp_q returns 1 when the first value is larger. So the framerate is forced only for
        // the H264 QSV codec whose stream time base is finer than 1/100, e.g. 1/90000.
        if (new string((sbyte*)(*codec).name) == FFEncoderProfile_H264_qsv.VideoAvCodecName && libavutil.av_cmp_q(qsvRequiredFrameRate, _codecContext->time_base) == 1)
        {
            _codecContext->framerate = qsvRequiredFrameRate;
        }

        _codecContext->codec = _codec;
    }

    ~FFEncoderCodecContext()
    {
        Dispose(false);
    }


    protected AVCodecContext* _codecContext;
    protected AVCodec* _codec;
    private bool _disposed;

    public AVCodecContext* CodecContext => _codecContext;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposing)
    {
        try
        {
            if (!_disposed)
            {
                {
                    // Frees the native context on both dispose paths and sets the pointer to null.
                    ffmpeg.avcodec_free_context(ref _codecContext);
                }
            }
        }
        finally
        {
            _disposed = true;
        }
    }

    public void EndStreamAndStartDrainingMode()
    {
        try
        {
            // A null frame switches the encoder into draining. After this only Receive is valid,
            // until it reports NoMoreOutput.
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.avcodec_send_frame(_codecContext, null), nameof(ffmpeg.avcodec_send_frame));
        }
        catch (FFmpegException e)
        {
            throw CreateExceptionWithLogEntries(e);
        }
    }

    public ReceivePacketResultEnum Receive(ReceivePacketCallback callback)
    {
        // Hands every ready packet to the callback. It only ever returns NoneAvailableNow (EAGAIN)
        // or NoMoreOutput (EOF).
        while (true)
        {
            var pkt = new AVPacket();
            try
            {
                var ret = ffmpeg.avcodec_receive_packet(_codecContext, &pkt);
                if (ret == ffmpeg.AVERROR(ffmpeg.EAGAIN))
                {
                    // Cannot return packat no input is available for encoding at this time
                    // Good
                    return ReceivePacketResultEnum.NoneAvailableNow;
                }
                else if (ret == ffmpeg.AVERROR_EOF)
                {
                    return ReceivePacketResultEnum.NoMoreOutput;
                }

                FFMpegHelper.ThrowExceptionForErr(ret, nameof(ffmpeg.avcodec_receive_packet));
                callback(ref pkt);
            }
            finally
            {
                // The packet is released after each callback, so a callback that keeps the data
                // must take its own reference.
                ffmpeg.av_packet_unref(&pkt);
            }
        }
    }

    public enum ReceivePacketResultEnum
    {
        CouldBeMoreAvailable = 0,
        NoneAvailableNow,
        NoMoreOutput,
        // Names the decoders of 041 and 106 use.
        Success = CouldBeMoreAvailable,
        Again = NoneAvailableNow,
        EndOfStream = NoMoreOutput
    }

    private long _lastPts = -1;

    // This was added as a quick fix for no audio on some of the generated output videos due to non-monotonically increasing dts to muxer error codes when muxing the audio packet
    // A better "fix" would probably be to sort the packets based on pts when demuxing / muxing since we don't know what else could be causing this
    private int _omittedFrames = 0;
    private int _encodedFrames = 0;

    public delegate void ReceivePacketCallback(ref AVPacket pkt);

    /// <summary>
    /// A frame whose pts is not above the last accepted one is dropped instead of sent, with a
    /// warning logged at most once per second.
    /// </summary>
    public unsafe void Send(AVFrame* avFrame)
    {
        // A null frame skips the pts check and drains the encoder, like
        // EndStreamAndStartDrainingMode.
        if (avFrame != null)
        {
            if (_lastPts >= avFrame->pts)
            {
                ThrottledLogHelper.LogThrottled(1.s(), "SendOmitting frame", m => Log.Video.Warn(m),
                    $"Omitting frame {++_omittedFrames}/{++_encodedFrames}({(double)_omittedFrames / (_encodedFrames + _omittedFrames):P}), lastPts: {_lastPts}, avframePts: {avFrame->pts}");
                return;
            }
        }

        try
        {
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.avcodec_send_frame(_codecContext, avFrame), nameof(ffmpeg.avcodec_send_frame));
        }
        catch (FFmpegException e)
        {
            throw CreateExceptionWithLogEntries(e);
        }

        _encodedFrames++;

        if (avFrame != null)
        {
            if (_lastPts >= avFrame->pts)
            {
                throw new ArgumentException("avFrame->pts >= _lastPts", nameof(avFrame));
            }

            // Advances only after a successful send, so a failed send does not block a retry with
            // the same pts.
            _lastPts = avFrame->pts;
        }
    }

    protected unsafe Exception CreateExceptionWithLogEntries(FFmpegException e)
    {
        // Keeps the text between the first and second ']', e.g. "[enc @ ctx] Device lost" becomes
        // "Device lost".
        string TrimPrefix(string v)
        {
            if (v.StartsWith('['))
            {
                return v.Split(']')[1].Trim(' ');
            }

            return v;
        }
        var codecName = new string((sbyte*)_codec->name);
        List<string> recentLogs;
        lock (libavutil.RecentLogEntries)
        {
            // Takes a snapshot under the list's lock. Only the last two entries naming this codec
            // go into the message.
            recentLogs = libavutil.RecentLogEntries.Where(v => v.Contains(codecName)).TakeLast(2).ToList();
        }
        var detail = recentLogs.Select(TrimPrefix).Select(v => v.Trim('\n'));
        return new VideoException($"Video encoder failure ({codecName})\n{string.Join("\n", detail)}", e);
    }

    public void Flush()
    {
        // Discards frames and packets buffered inside the encoder.
        ffmpeg.avcodec_flush_buffers(CodecContext);
    }
}
