/*
 * Runs one output stream of a muxer: each frame's pts is rescaled to the codec time base, the
 * frame goes to the encoder's codec context, and every packet that comes back is rescaled to the
 * stream time base, has its dts kept increasing, and is passed to the shared format context for
 * interleaved writing. EncodeAndWriteNewFrame sends one frame and then drains whatever packets are
 * ready. Finish switches the encoder to draining mode, writes the remaining packets and flushes
 * the output. Once the encoder has reported that no more output will come, new frames are refused.
 * The audio and video subclasses supply the codec context and copy its parameters into the
 * stream's codecpar.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Utils;
using MotionCatalyst.Logging;
using MelraLin.Video.FFmpeg.Encoder.Profiles;

namespace MelraLin.Video.FFmpeg.Encoder;

public abstract unsafe class FFEncoderOutputStream : IFFStreamEncode, IDisposable
{
    /// <summary>
    /// Shared with the other streams of the same file; this class only adds its stream to it and
    /// writes packets through it, and Dispose does not dispose it.
    /// </summary>
    private readonly FFEncoderAVFormatContext _outputContext;
    /// <summary>
    /// Sees each frame pts after rescaling to the codec time base; a frame it rejects is dropped
    /// instead of sent to the encoder.
    /// </summary>
    private readonly MonotonicCheckerIncreasingLong _timeStampChecker = new MonotonicCheckerIncreasingLong();
        
    /// <summary>
    /// Reported as a total by Finish; KeepDtsIncreasing logs only the first move.
    /// </summary>
    private int _movedPackets;                       // packets whose dts we had to nudge
    /// <summary>
    /// Stays AV_NOPTS_VALUE until a packet with a dts has been written, and while it does,
    /// KeepDtsIncreasing leaves packets alone.
    /// </summary>
    private long _lastWrittenDts = ffmpeg.AV_NOPTS_VALUE;
    private bool _encodingStarted;
    /// <summary>
    /// Set only in ReceiveAndWriteFrames when the encoder reports NoMoreOutput.
    /// </summary>
    private bool _finished;
    private bool _isDisposed;

    /// <summary>
    /// Can be null after a subclass has been disposed, which is why Finish and
    /// ReceiveAndWriteFrames check for null.
    /// </summary>
    internal abstract FFEncoderCodecContext CodecContext { get; }

    protected FFEncoderOutputStream(int id, FFEncoderAVFormatContext outputContext, AVRational timeBase)
    {
        ArgumentNullException.ThrowIfNull(outputContext);
            
        _outputContext = outputContext ?? throw new ArgumentNullException(nameof(outputContext));
        // The new stream is registered with the format context; its index is later stamped onto
        // every packet in WritePacket.
        Stream = ffmpeg.avformat_new_stream(outputContext.Context, codec: null);
        if (Stream == null)
        {
            throw new FFmpegAllocationException("avformat_new_stream");
        }

        Stream->id = id;
        Stream->time_base = timeBase;
    }

    ~FFEncoderOutputStream()
    {
        Dispose(false);
    }

    public AVStream* Stream { get; }

    protected void SetStreamMetadata(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(value);
            
        // av_dict_set takes the address of the dictionary pointer and may replace it, so a local
        // copy is passed in and written back to the stream before ret is checked.
        var dictionary = Stream->metadata;

        int ret = ffmpeg.av_dict_set(&dictionary, key, value, 0);
        Stream->metadata = dictionary;

        if (ret < 0)
        {
            throw new FFmpegException(ret, $"Failed to set stream metadata: {key}={value}");
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A null frame skips the rescale and the check and goes straight to CodecContext.Send.
    /// </summary>
    public void EncodeAndWriteNewFrame(AVFrame* avFrame, AVRational frameTimeBase)
    {
        if (_finished)
        {
            throw new InvalidOperationException("can not encode new frame after calling FinishEncoding");
        }

        bool framePtsBeforeLastPacketDtsOrPts = false;
        if (avFrame != null)
        {
            // For example, pts 2 in a 1/30 frame time base becomes 6000 in a 1/90000 codec time
            // base.
            avFrame->pts = ffmpeg.av_rescale_q(avFrame->pts, frameTimeBase, CodecContext.CodecContext->time_base);
            // With a 1/60 frame time base and a 1/30 codec time base, pts 1 and pts 2 both round
            // to 1, and the second frame is the one this check drops.
            framePtsBeforeLastPacketDtsOrPts = !_timeStampChecker.CheckMonotonicNext(avFrame->pts);
        }

        // https://www.ffmpeg.org/pipermail/ffmpeg-user/2012-January/005119.html
        // If frame pts would have the samt pts as the last packet,
        // avcodec_send_frame will return -22 (Ivalid Argument).
        // Hence just do not encode this frame.
        if (framePtsBeforeLastPacketDtsOrPts)
        {
            FormattableString msg = $"Omitting frame to conform to time_base (Stream->time_base: {Stream->time_base}, CodecContext->time_base: {CodecContext.CodecContext->time_base})";
            ThrottledLogHelper.LogThrottled(TimeSpan.FromSeconds(1), "EncodeAndWriteNewFrameOmitting frame to conform to framerate",
                m => { Log.Video.Warn(m); }, msg);
        }
        else
        {
            CodecContext.Send(avFrame);
        }

        // Runs even when the frame was dropped, so that packets the encoder already produced are
        // still written.
        ReceiveAndWriteFrames();
    }
        
    public void Finish()
    {
        try
        {
            // The order matters: draining first, then collecting every remaining packet, then
            // flushing the muxer.
            CodecContext?.EndStreamAndStartDrainingMode();
            ReceiveAndWriteFrames();
            _outputContext.Flush();
        }
        finally
        {
            // In the finally block, so the count of moved packets is logged even when draining or
            // flushing throws.
            if (_movedPackets > 0)
            {
                Log.Video.Warn($"{_outputContext.FileName}: moved the dts of {_movedPackets} packet(s) in stream {Stream->index} so each followed the one before it");
            }
        }

        // Also reached when CodecContext is null, because ReceiveAndWriteFrames then returns
        // without setting _finished.
        if (!_finished)
        {
            throw new InvalidOperationException("Video encoder did not finish correctly");
        }
    }

    public void MarkStarted()
    {
        _encodingStarted = true;
    }

    /// <summary>
    /// The codec context is disposed only on an explicit Dispose; the finalizer path only marks the
    /// object as disposed. The subclasses clear their own field before calling this, so the codec
    /// context is not disposed twice.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            if (!isDisposing)
            {
                return;
            }

            CodecContext?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SetFrameMetadata(AVFrame* frame, string key, string value)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(value);
            
        if (frame is null)
        {
            throw new ArgumentNullException(nameof(frame));
        }

        // Same write-back of a possibly replaced dictionary pointer as in SetStreamMetadata.
        var dictionary = frame->metadata;

        int ret = ffmpeg.av_dict_set(&dictionary, key, value, 0);
        frame->metadata = dictionary;

        if (ret < 0)
        {
            throw new FFmpegException(ret, $"Failed to set frame metadata: {key}={value}");
        }
    }

    public void SetFrameMetadata(AVFrame* frame, IDictionary<string, string> metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
            
        if (frame is null)
        {
            throw new ArgumentNullException(nameof(frame));
        }

        // Pairs are set one at a time in enumeration order; if one fails, it throws and the pairs
        // set before it stay on the frame.
        foreach (var kvp in metadata)
        {
            SetFrameMetadata(frame, kvp.Key, kvp.Value);
        }
    }

    public void WritePacket(AVPacket* pkt, AVRational codecTimeBase)
    {
        // For example, pts 6000 in a 1/90000 codec time base becomes 67 in a 1/1000 stream time
        // base (66.67 rounded).
        ffmpeg.av_packet_rescale_ts(pkt, codecTimeBase, Stream->time_base);

        // Runs after the rescale, because the comparison with _lastWrittenDts is made in stream
        // time base units.
        KeepDtsIncreasing(pkt);

        pkt->stream_index = Stream->index;
        long dts = pkt->dts;        // remember it: the muxer frees the packet inside av_interleaved_write_frame
        _outputContext.InterleavedWritePacket(pkt);
        // A packet with no dts leaves the last known dts unchanged.
        if (dts != ffmpeg.AV_NOPTS_VALUE)
        {
            _lastWrittenDts = dts;
        }
    }

    /// <summary>
    /// Once a container has seen a dts on a stream it does not accept a packet
    /// with a lower one (and, unless the output format allows it, an equal one).
    /// So every packet is checked here and moved up just far enough to follow
    /// the one before it.
    /// </summary>
    private void KeepDtsIncreasing(AVPacket* pkt)
    {
        if (pkt->dts == ffmpeg.AV_NOPTS_VALUE || _lastWrittenDts == ffmpeg.AV_NOPTS_VALUE)
        {
            return;
        }

        // For example, if the last dts was 100 and equal values are not allowed, lowest is 101, so
        // a packet with dts 99 is moved to 101.
        long lowest = _outputContext.OutputFormatAllowsEqualDts
            ? _lastWrittenDts
            : _lastWrittenDts + 1;

        if (pkt->dts >= lowest)
        {
            return;
        }

        if (_movedPackets++ == 0)
        {
            Log.Video.Warn($"{_outputContext.FileName}: moved packet dts {pkt->dts} to {lowest} so it follows the previous packet (stream {Stream->index}, time_base: {Stream->time_base})");
        }

        pkt->dts = lowest;

        // A display time that has slipped behind the new dts would put the
        // packet on screen before it is decoded, so hold it back to the new
        // dts as well.
        if (pkt->pts != ffmpeg.AV_NOPTS_VALUE && pkt->pts < lowest)
        {
            pkt->pts = lowest;
        }
    }

    /// <summary>
    /// The callback runs once for each packet the encoder hands back, and writes it using the codec
    /// time base as the source time base.
    /// </summary>
    private void ReceiveAndWriteFrames()
    {
        if (CodecContext == null)
        {
            return;
        }

        var result = CodecContext.Receive((ref AVPacket pkt) => { fixed (AVPacket* packet = &pkt) WritePacket(packet, CodecContext.CodecContext->time_base); });
        switch (result)
        {
            // The encoder needs more input before it can produce another packet.
            case FFEncoderCodecContext.ReceivePacketResultEnum.NoneAvailableNow:
                // done only for this time
                return;
            case FFEncoderCodecContext.ReceivePacketResultEnum.NoMoreOutput:
                // done completely
                _finished = true;
                return;
            // Any other result value throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}

/// <summary>
/// Builds an audio encoder bound to the base class's stream and publishes its parameters on that
/// stream.
/// </summary>
public sealed unsafe class FFEncoderOutputStreamAudio : FFEncoderOutputStream
{
    private FFEncoderCodecContextAudio? _codecContext;
    private bool _isDisposed;

    public FFEncoderOutputStreamAudio(int id, FFEncoderAVFormatContext outputContext,
        MotionCatalyst.DomainModel.Video.AudioMediaType audioMediaType, AVCodec* codec, AVRational timebase, FFEncoderOptions encoderOptions)
        : base(id, outputContext, timebase)
    {
        ArgumentNullException.ThrowIfNull(outputContext);
        ArgumentNullException.ThrowIfNull(audioMediaType);

        _codecContext = new FFEncoderCodecContextAudio(outputContext, Stream, codec, audioMediaType, encoderOptions);

        // Runs after the codec context is set up, so codecpar holds the encoder's final settings
        // before the muxer writes its header.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.avcodec_parameters_from_context(Stream->codecpar, _codecContext.CodecContext), "avcodec_parameters_from_context");
    }

    ~FFEncoderOutputStreamAudio()
    {
        Dispose(false);
    }

    internal override FFEncoderCodecContext CodecContext => _codecContext;

    /// <summary>
    /// Disposes and clears the codec context first, so base.Dispose then finds CodecContext null
    /// and does nothing more with it.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                CodecContext?.Dispose();
                _codecContext = null;
            }
        }
        finally
        {
            base.Dispose(isDisposing);
            _isDisposed = true;
        }
    }
}

public sealed unsafe partial class FFEncoderOutputStreamVideo : FFEncoderOutputStream
{
    private FFEncoderCodecContextVideo? _codecContext;
    private bool _isDisposed;

    /// <summary>
    /// Chains to another constructor of this class before building the video codec context on the
    /// stream it created.
    /// </summary>
    public FFEncoderOutputStreamVideo(int id, FFEncoderAVFormatContext outputContext, Core.ImageMediaType inputMediaType, AVCodec* videoCodec, AVRational timebase, FFEncoderOptions encoderOptions, AVBufferRef* hwframeCtxRef = null, AVBufferRef* hwDeviceCtxRef = null, IReadOnlyDictionary<string, string> extraCodecParameters = null)
        : this(id, outputContext, inputMediaType, timebase, encoderOptions)
    {
        _codecContext = new FFEncoderCodecContextVideo(outputContext, Stream, videoCodec, inputMediaType, encoderOptions, Stream->sample_aspect_ratio, hwframeCtxRef, hwDeviceCtxRef, extraCodecParameters);
        // As with audio, the encoder parameters are copied to codecpar once the codec context
        // exists.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.avcodec_parameters_from_context(Stream->codecpar, _codecContext.CodecContext), "avcodec_parameters_from_context");
    }

    internal override FFEncoderCodecContext CodecContext => _codecContext;

    protected override void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                _codecContext?.Dispose();
                _codecContext = null;
            }
        }
        finally
        {
            base.Dispose(isDisposing);
            _isDisposed = true;
        }
    }
}
