using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Concurrency;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Video.FFMS2;

/// <summary>
/// Video decoder using FFmpeg libraries directly.
/// </summary>
public sealed class VideoDecoderFFmpeg : IDisposable
{
    /// <summary>
    /// Path of the video file, checked to exist at construction.
    /// </summary>
    private readonly FileInfo _file;

    private bool _isDisposed = false;
    /// <summary>
    /// Guards GetFrame: frames can only be fetched once this is set.
    /// </summary>
    private bool _loaded = false;

    // FFmpeg state
    private unsafe AVFormatContext* _formatCtx;
    private unsafe AVCodecContext* _codecCtx;
    /// <summary>
    /// Scratch frame reused by every decode; callers only ever receive clones of it, never this
    /// pointer.
    /// </summary>
    private unsafe AVFrame* _frame;
    /// <summary>
    /// Scratch packet shared by indexing and decoding; each read packet must be unreferenced before
    /// the next av_read_frame.
    /// </summary>
    private unsafe AVPacket* _packet;

    /// <summary>
    /// Serialises seek, decode and dispose, because the format and codec contexts hold a single
    /// read position and decoder state.
    /// </summary>
    private readonly Lock _syncRoot = new();

#pragma warning disable IDE0028 // Simplify collection initialization
    private SortedDictionary<long, int> _timeToFrame = null;
    /// <summary>
    /// Sorted copy of the _timeToFrame keys, kept so the nearest-time search can index by position.
    /// </summary>
    private List<long> _timeToFrameKeysList = null;
    private SortedDictionary<int, long> _frameToTime = null;
#pragma warning restore IDE0028 // Simplify collection initialization
    /// <summary>
    /// Index of the video stream in _formatCtx-&gt;streams; -1 until a stream is chosen.
    /// </summary>
    private int _videoStreamIndex = -1;

    public VideoDecoderFFmpeg(FileInfo file)
    {
        ArgumentNullException.ThrowIfNull(file, nameof(file));

        if (!file.Exists)
        {
            throw new FileNotFoundException("Video file not found", file.FullName);
        }

        _file = file;
    }

    /// <summary>
    /// Duration of the video
    /// </summary>
    public TimeSpan Duration { get; private set; }

    /// <summary>
    /// Video resolution (FPS as a fraction)
    /// </summary>
    public Rational Resolution { get; private set; }

    /// <summary>
    /// Start time of the video
    /// </summary>
    public TimeSpan TimeStart { get; private set; }

    /// <summary>
    /// End time of the video
    /// </summary>
    public TimeSpan TimeStop { get; private set; }

    /// <summary>
    /// Pixel format of decoded frames
    /// </summary>
    public AVPixelFormat? PixelFormat { get; private set; }

    /// <summary>
    /// Frame width
    /// </summary>
    public unsafe int FrameWidth => _codecCtx is null ? 0 : _codecCtx->width;

    /// <summary>
    /// Frame height
    /// </summary>
    public unsafe int FrameHeight => _codecCtx is null ? 0 : _codecCtx->height;

    public SortedDictionary<int, long> FrameToTime
    {
        get => _frameToTime;
    }

    public SortedDictionary<long, int> TimeToFrame
    {
        get => _timeToFrame;
    }

    /// <summary>
    /// Builds frame index by iterating through video packets.
    /// </summary>
    private unsafe void BuildFrameIndex(AVStream* stream, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        // Frame numbers count video packets in read order, so they follow stream order rather than
        // presentation order.
        _timeToFrame = [];
        _frameToTime = [];
        // With no timestamped packets these stay at MaxValue and MinValue, and TimeStart then ends
        // up later than TimeStop.
        TimeSpan tsMin = TimeSpan.MaxValue;
        TimeSpan tsMax = TimeSpan.MinValue;

        int frameNumber = 0;

        while (ffmpeg.av_read_frame(_formatCtx, _packet) >= 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (_packet->stream_index == _videoStreamIndex)
            {
                // Falls back to the decode timestamp when a packet carries no presentation
                // timestamp.
                long pts = _packet->pts != ffmpeg.AV_NOPTS_VALUE ? _packet->pts : _packet->dts;

                if (pts != ffmpeg.AV_NOPTS_VALUE)
                {
                    // Rescales to 100 ns TimeSpan ticks, rounding to nearest. Example: pts 3003 in
                    // 1/90000 gives 333,667 ticks, about 33.37 ms.
                    TimeSpan timestamp = TimeSpan.FromTicks(ffmpeg.av_rescale_q(pts, stream->time_base, new AVRational { num = 1, den = 10_000_000 }));

                    tsMin = timestamp < tsMin ? timestamp : tsMin;
                    tsMax = timestamp > tsMax ? timestamp : tsMax;

                    // Two packets with the same timestamp keep only the later frame number here,
                    // so this map can hold fewer entries than _frameToTime.
                    _timeToFrame[timestamp.Ticks] = frameNumber;
                    _frameToTime[frameNumber] = timestamp.Ticks;
                }

                // Counted even when no timestamp exists, so later frame numbers still match packet
                // order; such frames get no index entry.
                frameNumber++;
                progress?.Report(frameNumber / 1000.0); // Rough progress estimate
            }

            ffmpeg.av_packet_unref(_packet);
        }

        // Seek back to beginning
        ffmpeg.av_seek_frame(_formatCtx, _videoStreamIndex, 0, ffmpeg.AVSEEK_FLAG_BACKWARD);
        // The decoder was not fed during indexing, but any old state is dropped so the first
        // GetFrame starts from a clean decoder.
        ffmpeg.avcodec_flush_buffers(_codecCtx);

        TimeStart = tsMin;
        TimeStop = tsMax;

        // Materialize keys for fast binary search lookups later
        _timeToFrameKeysList = [.. _timeToFrame.Keys];

        Log.Video.Info($"Built frame index: {frameNumber} frames, {TimeStart} to {TimeStop}");
    }

    /// <summary>
    /// Opens the file, picks its best video stream, opens a decoder for it and indexes its frames;
    /// frames can be fetched only after this.
    /// </summary>
    public unsafe void Load(IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        using var _ = _syncRoot.EnterScope();

        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // A second load starts again from a freshly opened input.
        _loaded = false;
        Cleanup();

        AVFormatContext* formatCtx = null;
        int ret = ffmpeg.avformat_open_input(&formatCtx, _file.FullName, null, null);
        if (ret < 0)
        {
            throw new InvalidOperationException($"Could not open video file {_file.FullName} (error {ret}).");
        }
        _formatCtx = formatCtx;

        ret = ffmpeg.avformat_find_stream_info(_formatCtx, null);
        if (ret < 0)
        {
            throw new InvalidOperationException($"Could not read the streams of {_file.FullName} (error {ret}).");
        }

        AVCodec* codec = null;
        _videoStreamIndex = ffmpeg.av_find_best_stream(_formatCtx, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0);
        if (_videoStreamIndex < 0 || codec == null)
        {
            throw new InvalidOperationException($"No decodable video stream in {_file.FullName} (error {_videoStreamIndex}).");
        }
        AVStream* stream = *(_formatCtx->streams + _videoStreamIndex);

        _codecCtx = ffmpeg.avcodec_alloc_context3(codec);
        ret = ffmpeg.avcodec_parameters_to_context(_codecCtx, stream->codecpar);
        if (ret >= 0)
        {
            ret = ffmpeg.avcodec_open2(_codecCtx, codec, null);
        }
        if (ret < 0)
        {
            throw new InvalidOperationException($"Could not open the video decoder for {_file.FullName} (error {ret}).");
        }

        _frame = ffmpeg.av_frame_alloc();
        _packet = ffmpeg.av_packet_alloc();

        PixelFormat = _codecCtx->pix_fmt;
        // The average frame rate is the stream's own; the base rate stands in when it is unknown.
        var frameRate = stream->avg_frame_rate.num > 0 && stream->avg_frame_rate.den > 0 ? stream->avg_frame_rate : stream->r_frame_rate;
        Resolution = new Rational(frameRate.num, frameRate.den);

        BuildFrameIndex(stream, progress, cancellationToken);
        Duration = TimeStop - TimeStart;

        _loaded = true;
    }

    /// <summary>
    /// Gets frame at or closest to specified time.
    /// Returns a frame that caller must free with FreeFrame().
    /// </summary>
    public unsafe AVFrame* GetFrameClosest(TimeSpan time)
    {
        using var _ = _syncRoot.EnterScope();

        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // An empty index returns null instead of searching.
        if (_timeToFrameKeysList == null || _timeToFrameKeysList.Count == 0)
        {
            return null;
        }

        // Perform a binary search on the timestamps
        int idx = BinarySearchUtils.BinarySearchIndexOfNearest(_timeToFrameKeysList, time.Ticks);

        // Out-of-range results from the search are treated as "no frame" rather than as an error.
        if (idx < 0 || idx >= _timeToFrameKeysList.Count)
        {
            return null;
        }

        long nearestTick = _timeToFrameKeysList[idx];
        int frameNumber = _timeToFrame[nearestTick];

        return GetFrame(frameNumber);
    }

    /// <summary>
    /// Gets a specific frame by frame number.
    /// Returns a frame that caller must free with FreeFrame().
    /// </summary>
    public unsafe AVFrame* GetFrame(int frameNumber = 0)
    {
        using var _ = _syncRoot.EnterScope();

        ObjectDisposedException.ThrowIf(_isDisposed, this);

        if (!_loaded)
        {
            throw new InvalidOperationException("VideoDecoderFFmpeg must be loaded before getting frames.");
        }


        // The stream's time_base is needed to turn index ticks back into stream units for seeking.
        AVStream* stream = *(_formatCtx->streams + _videoStreamIndex);

        // Seek to the requested frame timestamp
        if (!_frameToTime.TryGetValue(frameNumber, out var ticks))
        {
            Log.Video.Warn($"Frame {frameNumber} not found in index");
            return null;
        }
        // Reverses the indexing rescale. Example: 333,667 ticks in a 1/90000 base gives pts 3003.
        long timestamp = ffmpeg.av_rescale_q(ticks, new AVRational { num = 1, den = 10_000_000 }, stream->time_base);

        // Perform a "real" seek
        // BACKWARD uses any keyframe at or before
        // PTS and will advance the decoder from that key frame
        // so that the requested frame is returned.
        int seekResult = ffmpeg.av_seek_frame(_formatCtx, _videoStreamIndex, timestamp, ffmpeg.AVSEEK_FLAG_BACKWARD);
        // On a failed seek, decoding continues from wherever the demuxer currently stands.
        if (seekResult < 0)
        {
            Log.Video.Warn($"Seek failed for frame {frameNumber}, pts={timestamp}");
            // Don't return null yet - we'll decode from here anyway
        }

        // Drops frames buffered from before the seek so they are not returned for the new
        // position.
        ffmpeg.avcodec_flush_buffers(_codecCtx);

        AVFrame* result = null;

        while (ffmpeg.av_read_frame(_formatCtx, _packet) >= 0)  // Read next packet, decode it
        {
            if (_packet->stream_index != _videoStreamIndex)
            {
                ffmpeg.av_packet_unref(_packet);
                continue;  // Skip non-video packets
            }

            // Send it to the decoder (decoder will process it)
            var sendResult = ffmpeg.avcodec_send_packet(_codecCtx, _packet);
            // The decoder has taken its own reference by now, so the packet can be reused straight
            // away.
            ffmpeg.av_packet_unref(_packet);

            if (sendResult < 0)
            {
                Log.Video.Warn($"avcodec_send_packet failed: {sendResult}");
                continue;
            }

            // Receive decoded frame
            AVFrame* decodedFrame = _frame;
            // Every frame the decoder has queued is received before the next packet is sent.
            int receiveResult;

            while ((receiveResult = ffmpeg.avcodec_receive_frame(_codecCtx, decodedFrame)) == 0)
            {
                long pts = decodedFrame->pts != ffmpeg.AV_NOPTS_VALUE ? decodedFrame->pts : decodedFrame->best_effort_timestamp;

                // If the decoded frame is before the seek target, keep decoding more frames.
                // Non-keyframe video often requires decoding several frames after a seek.
                if (pts < timestamp)
                {
                    continue;
                }

                // Clone the frame to give to caller
                result = ffmpeg.av_frame_clone(decodedFrame);
                break;
            }

            if (result != null)
            {
                break;
            }
            else if (receiveResult != ffmpeg.AVERROR(ffmpeg.EAGAIN)) // EAGAIN means need more packets
            {
                Log.Video.Warn($"avcodec_receive_frame failed: {receiveResult}");
            }
        }

        // If we didn't find an exact match, try to flush the decoder
        if (result == null)
        {
            // A null packet puts the decoder into draining mode so it releases frames it is still
            // holding at end of stream.
            ffmpeg.avcodec_send_packet(_codecCtx, null); // Flush
            AVFrame* decodedFrame = _frame;

            while (ffmpeg.avcodec_receive_frame(_codecCtx, decodedFrame) == 0)
            {
                long pts = decodedFrame->pts != ffmpeg.AV_NOPTS_VALUE ? decodedFrame->pts : decodedFrame->best_effort_timestamp;

                if (pts < timestamp)
                {
                    continue;
                }

                result = ffmpeg.av_frame_clone(decodedFrame);
                break;
            }

            // Reset decoder for next seek
            ffmpeg.avcodec_flush_buffers(_codecCtx);
        }

        return result;
    }

    /// <summary>
    /// Frees a frame allocated by GetFrame() or GetFrameClosest()
    /// </summary>
    public unsafe void FreeFrame(AVFrame* frame)
    {
        // Null is accepted and ignored.
        if (frame != null)
        {
            AVFrame* f = frame;
            // av_frame_free takes a pointer to the pointer and nulls only the local copy; the
            // caller's pointer is left dangling.
            ffmpeg.av_frame_free(&f);
        }
    }

    /// <summary>
    /// Frees in reverse order of dependency: frame and packet first, then the codec context, then
    /// the input context it decodes from.
    /// </summary>
    private unsafe void Cleanup()
    {
        if (_frame != null)
        {
            AVFrame* f = _frame;
            ffmpeg.av_frame_free(&f);
            _frame = null;
        }

        if (_packet != null)
        {
            AVPacket* p = _packet;
            ffmpeg.av_packet_free(&p);
            _packet = null;
        }

        if (_codecCtx != null)
        {
            AVCodecContext* c = _codecCtx;
            ffmpeg.avcodec_free_context(&c);
            _codecCtx = null;
        }

        if (_formatCtx != null)
        {
            AVFormatContext* fmt = _formatCtx;
            ffmpeg.avformat_close_input(&fmt);
            _formatCtx = null;
        }
    }

    #region IDisposable

    public void Dispose()
    {
        using var _ = _syncRoot.EnterScope();

        if (_isDisposed)
        {
            return;
        }

        try
        {
            Cleanup();
        }
        finally
        {
            // Set in finally so a failing Cleanup still marks the object disposed and a second
            // Dispose returns early.
            _isDisposed = true;
        }
    }

    #endregion
}
