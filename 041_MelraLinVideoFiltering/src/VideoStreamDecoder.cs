namespace MelraLin.Video.Filtering
{
    using System.Diagnostics.CodeAnalysis;
    using global::FFmpeg.AutoGen.Bindings.DllImport;
    using MelraLin.Video.Core;
    using MelraLin.Video.FFmpeg;
    using MelraLin.Video.FFmpeg.Encoder;
    using MelraLin.Video.FFmpeg.Utils;
    using global::MotionCatalyst.Logging;
    using TelnoRen.Utilities.Ref;

    public sealed unsafe partial class VideoStreamDecoder : IVideoStreamDecoder
    {
        private const int PACKET_NOT_ENOUGH_DATA = -1094995529; // AVERROR_INVALIDDATA
        private const int MJPEG_BARE_ERROR = -1;

        private AVCodecContext* _codecCtx;
        private bool _isDisposed;

        private readonly AVCodecContext_get_format _getFormat;
        private readonly Lock _syncRoot = new();
        private readonly AVPixelFormat _preferredPixelFormat;
        private readonly IAVFrameAllocator _frameAllocator;
        private readonly AVCodecID _codecId;

        // Per-decoder tallies of frames this decoder skipped because FFmpeg's MJPEG decoder could not read them
        // as JPEG data (-1, see MJPEG_BARE_ERROR) or because the packet held no image at all (see PACKET_NOT_ENOUGH_DATA).
        // Those failures are tolerated: the frame is dropped, decoding carries on, and the operator is told about it.
        // MJPEG frames only, any other codec is unaffected.
        private int _unreadableFrameCount;
        private int _invalidMjpegPacketCount;

        public VideoStreamDecoder(AVCodecID avCodecID)
            : this(avCodecID,
                GetDefaultPixelFormat(avCodecID))
        {

        }

        public VideoStreamDecoder(AVCodecID avCodecID, ImagePixelFormatEnum outputPixelFormat)
            : this(avCodecID, outputPixelFormat, AVFrameAllocator.Instance)
        {
        }

        /// <summary>
        /// Opens FFmpeg's software decoder for the codec. When the decoder offers a choice of
        /// output formats, GetFormat picks outputPixelFormat if offered, else the first software
        /// format. Frames are allocated and freed through frameAllocator.
        /// </summary>
        internal VideoStreamDecoder(AVCodecID avCodecID, ImagePixelFormatEnum outputPixelFormat, IAVFrameAllocator frameAllocator)
        {
            ArgumentNullException.ThrowIfNull(frameAllocator);
            _codecId = avCodecID;
            _frameAllocator = frameAllocator;
            _preferredPixelFormat = outputPixelFormat.GetFFmpegFormat();
            OutputImageFormat = new ImageFormat(outputPixelFormat);

            var codec = ffmpeg.avcodec_find_decoder(avCodecID);
            if (codec == null)
            {
                throw new VideoFilteringException($"No FFmpeg decoder for {avCodecID}");
            }

            _codecCtx = ffmpeg.avcodec_alloc_context3(codec);
            if (_codecCtx == null)
            {
                throw new VideoFilteringException("avcodec_alloc_context3 returned null; out of memory allocating a decoder context");
            }

            // The delegate is kept in a field, so it is not collected while FFmpeg holds its pointer.
            _getFormat = GetFormat;
            _codecCtx->get_format = _getFormat;

            var ret = ffmpeg.avcodec_open2(_codecCtx, codec, null);
            if (ret < 0)
            {
                AVCodecContext* codecCtx = _codecCtx;
                ffmpeg.avcodec_free_context(&codecCtx);
                _codecCtx = null;
                FFMpegHelper.ThrowExceptionForErr(ret, nameof(ffmpeg.avcodec_open2));
            }
        }

        /// <summary>
        /// fmt is FFmpeg's list of offered formats, ended by AV_PIX_FMT_NONE. The preferred format
        /// wins if offered; otherwise the first format that is not a hardware surface; NONE if the
        /// list holds only hardware formats.
        /// </summary>
        internal static AVPixelFormat ChooseSoftwareFormat(AVPixelFormat* fmt, AVPixelFormat preferred)
        {
            var firstSoftware = AVPixelFormat.AV_PIX_FMT_NONE;
            for (var p = fmt; *p != AVPixelFormat.AV_PIX_FMT_NONE; p++)
            {
                if (*p == preferred)
                {
                    return preferred;
                }

                if (firstSoftware == AVPixelFormat.AV_PIX_FMT_NONE && !IsHardwareFormat(*p))
                {
                    firstSoftware = *p;
                }
            }

            return firstSoftware;
        }

        private static ImagePixelFormatEnum GetDefaultPixelFormat(AVCodecID codecId)
        {
            return codecId switch
            {
                AVCodecID.AV_CODEC_ID_MJPEG => ImagePixelFormatEnum.RGB24,
                AVCodecID.AV_CODEC_ID_H264 => ImagePixelFormatEnum.YUV420P,
                AVCodecID.AV_CODEC_ID_HEVC => ImagePixelFormatEnum.YUV420P,
                _ => ImagePixelFormatEnum.YUV420P
            };
        }

        public static AVCodecID GetCodecId(ImagePixelFormatEnum pixelFormat)
        {
            return pixelFormat switch
            {
                ImagePixelFormatEnum.MJPEG => AVCodecID.AV_CODEC_ID_MJPEG,
                ImagePixelFormatEnum.H264 => AVCodecID.AV_CODEC_ID_H264,
                ImagePixelFormatEnum.HEVC => AVCodecID.AV_CODEC_ID_HEVC,
                _ => AVCodecID.AV_CODEC_ID_NONE
            };
        }

        ~VideoStreamDecoder()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        public AVPixelFormat GetFormat(AVCodecContext* s, AVPixelFormat* fmt)
        {
            return ChooseSoftwareFormat(fmt, _preferredPixelFormat);
        }

        private static bool IsHardwareFormat(AVPixelFormat format)
        {
            var desc = ffmpeg.av_pix_fmt_desc_get(format);
            return desc != null && (desc->flags & (ulong)ffmpeg.AV_PIX_FMT_FLAG_HWACCEL) != 0;
        }

        public ImageFormat OutputImageFormat { get; }

        public void SendBytes(byte* bytes, int length)
        {
            using (_syncRoot.EnterScope())
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);
                SendBytesInternal(bytes, length);
            }
        }

        private void SendBytesInternal(byte* bytes, int length, long? ptsTicks = null)
        {
            AVPacket packet = new AVPacket { size = length, data = bytes };
            if (ptsTicks is { } ticks)
            {
                packet.pts = ticks;
                packet.dts = ticks;
            }

            var sendPacketResult = ffmpeg.avcodec_send_packet(_codecCtx, &packet);
            if (sendPacketResult == PACKET_NOT_ENOUGH_DATA)
            {
                if (_codecId == AVCodecID.AV_CODEC_ID_MJPEG)
                {
                    CountInvalidMjpegPacket();
                }

                return;
            }

            if (IsUnreadableFrameError(_codecId, sendPacketResult))
            {
                SkipUnreadableMjpegFrame();
                return;
            }

            FFMpegHelper.ThrowExceptionForErr(sendPacketResult);
        }

        internal static bool IsUnreadableFrameError(AVCodecID codecId, int ret) =>
            codecId == AVCodecID.AV_CODEC_ID_MJPEG && ret == MJPEG_BARE_ERROR;

        private void SkipUnreadableMjpegFrame()
        {
            _unreadableFrameCount++;
            if (_unreadableFrameCount == 1 || _unreadableFrameCount % 100 == 0)
            {
                Log.Video.Warn($"Skipped an unreadable or undecodable MJPEG frame. {_unreadableFrameCount} skipped by this decoder so far.");
            }
        }

        private void CountInvalidMjpegPacket()
        {
            _invalidMjpegPacketCount++;
            if (_invalidMjpegPacketCount == 1 || _invalidMjpegPacketCount % 100 == 0)
            {
                Log.Video.Warn($"The MJPEG decoder rejected a frame as invalid data (FFmpeg returns this " +
                               $"for a frame with no JPEG image in it, among other faults). {_invalidMjpegPacketCount} rejected by this decoder so far.");
            }
        }

        // The rejected-MJPEG-input tallies as a phrase for the caller to fold into a frame rate diagnostic line,
        // or null when this decoder rejected and skipped none; both categories are MJPEG-specific failures.
        public string? DescribeRejectedMjpegInput()
        {
            using (_syncRoot.EnterScope())
            {
                var invalidMjpeg = _invalidMjpegPacketCount > 0
                    ? $"The MJPEG decoder rejected {_invalidMjpegPacketCount} packets as invalid data (FFmpeg error {PACKET_NOT_ENOUGH_DATA}, \"{FFmpegException.GetFFmpegErrorMsg(PACKET_NOT_ENOUGH_DATA)}\"). " +
                               $"FFmpeg returns this for a frame with no JPEG image in it, among other faults."
                    : null;

                var unreadableFrame = _unreadableFrameCount > 0
                    ? $"The MJPEG decoder skipped {_unreadableFrameCount} frames it could not read or decode (FFmpeg error {MJPEG_BARE_ERROR})."
                    : null;

                return invalidMjpeg is null
                    ? unreadableFrame
                    : unreadableFrame is null
                        ? invalidMjpeg
                        : invalidMjpeg + " " + unreadableFrame;
            }
        }


        public void SendBytes(byte[] bytes)
        {
            using (_syncRoot.EnterScope())
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);
                fixed (byte* b = bytes)
                {
                    SendBytesInternal(b, bytes.Length);
                }
            }
        }

        public void SendBytes(byte[] bytes, long ptsTicks)
        {
            using (_syncRoot.EnterScope())
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);
                fixed (byte* b = bytes)
                {
                    SendBytesInternal(b, bytes.Length, ptsTicks);
                }
            }
        }

        private void SendFrameInternal(IVideoFrame videoFrame)
        {
            if (videoFrame.Image is NativeCompressedImage nativeCompressedImage)
            {
                SendImageInternal(nativeCompressedImage);
            }
            else
            {
                throw new ArgumentException("VideoFrame image is not NativeCompressedImage");
            }
        }

        public void SendFrame(Ref<IVideoFrame> videoFrame)
        {
            using (videoFrame)
            using (_syncRoot.EnterScope())
            {
                SendFrameInternal(videoFrame.Value);
            }
        }

        private void SendImageInternal(NativeCompressedImage compressedImage)
        {
            var nativeBuffer = compressedImage[0];
            if (nativeBuffer is null)
                throw new ArgumentException("Image.Buffers[0] is null");

            var data = (byte*)nativeBuffer;
            var size = (int)nativeBuffer.Size;

            SendBytesInternal(data, size);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool managed)
        {
            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                    return;

                if (managed && _unreadableFrameCount > 0)
                {
                    Log.Video.Warn($"Skipped {_unreadableFrameCount} unreadable or undecodable MJPEG frames in total over this decoder's lifetime.");
                }

                if (managed && _invalidMjpegPacketCount > 0)
                {
                    Log.Video.Warn($"Rejected {_invalidMjpegPacketCount} MJPEG frames as invalid data in total over this decoder's lifetime.");
                }

                try
                {
                    AVCodecContext* codecCtx = _codecCtx;
                    ffmpeg.avcodec_free_context(&codecCtx);
                    _codecCtx = null;
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }

        private static readonly AVRational TimeSpanTimeBase = new AVRational { num = 1, den = 10000000 };

        private FFEncoderCodecContext.ReceivePacketResultEnum TryReceiveAVFrame(out AVFrame* avFrame)
        {
            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                {
                    avFrame = null;
                    return FFEncoderCodecContext.ReceivePacketResultEnum.EndOfStream;
                }

                // Allocate the frame before receiving so a failed
                // avcodec_receive_frame cannot leak it. Ownership moves to the caller only on success.
                AVFrame* receiveTarget = _frameAllocator.Alloc();
                if (receiveTarget == null)
                {
                    throw new VideoFilteringException("av_frame_alloc returned null; out of memory allocating a decoder frame");
                }

                bool handedOff = false;
                try
                {
                    var receiveFrameResult = ffmpeg.avcodec_receive_frame(_codecCtx, receiveTarget);

                    if (receiveFrameResult == ffmpeg.AVERROR(ffmpeg.EAGAIN))
                    {
                        avFrame = null;
                        return FFEncoderCodecContext.ReceivePacketResultEnum.Again;
                    }

                    if (receiveFrameResult == ffmpeg.AVERROR_EOF)
                    {
                        avFrame = null;
                        return FFEncoderCodecContext.ReceivePacketResultEnum.EndOfStream;
                    }

                    // Treat anything else as an error
                    FFMpegHelper.ThrowExceptionForErr(receiveFrameResult, nameof(ffmpeg.avcodec_receive_frame));

                    avFrame = receiveTarget;
                    handedOff = true;

                    return FFEncoderCodecContext.ReceivePacketResultEnum.Success;
                }
                finally
                {
                    if (!handedOff)
                    {
                        _frameAllocator.Free(&receiveTarget);
                    }
                }
            }
        }

        public FFEncoderCodecContext.ReceivePacketResultEnum ReceiveVideoFrame([MaybeNullWhen(false)] out Ref<IVideoFrame>? avFrameRef, TimeSpan? timeOverride = default)
        {
            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                {
                    avFrameRef = null!;
                    return FFEncoderCodecContext.ReceivePacketResultEnum.EndOfStream;
                }

                return ReceiveVideoFrameInternal(out avFrameRef, timeOverride);
            }
        }

        private FFEncoderCodecContext.ReceivePacketResultEnum ReceiveVideoFrameInternal([MaybeNullWhen(false)] out Ref<IVideoFrame>? avFrameRef, TimeSpan? timeOverride = null)
        {
            AVFrame* avFrame;
            var receivePacketResultEnum = TryReceiveAVFrame(out avFrame);
            if (receivePacketResultEnum == FFEncoderCodecContext.ReceivePacketResultEnum.Success)
            {
                if (timeOverride is { } time)
                {
                    avFrame->pts = time.Ticks;
                }
                else if (avFrame->best_effort_timestamp != ffmpeg.AV_NOPTS_VALUE)
                {
                    avFrame->pts = avFrame->best_effort_timestamp;
                }

                try
                {
                    var avFrameVideoFrameRef = VideoFrameAV.Ref(avFrame, TimeSpanTimeBase).Own();
                    avFrameRef = avFrameVideoFrameRef.Cast<IVideoFrame>();
                    return receivePacketResultEnum;
                }
                finally
                {
                    _frameAllocator.Free(&avFrame);
                }
            }

            avFrameRef = null;
            return receivePacketResultEnum;
        }
    }
}
