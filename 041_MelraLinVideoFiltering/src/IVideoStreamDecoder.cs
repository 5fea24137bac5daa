/*
 * Contract for a video decoder. It is fed either compressed bytes, optionally with a presentation
 * time in ticks, or whole frames. Output is drained through ReceiveVideoFrame, which returns a
 * receive-packet status and may yield a frame, with an optional time override. OutputImageFormat
 * reports the format of the decoded frames.
 */
using FFmpeg.AutoGen;
using FFmpeg.AutoGen.Bindings.DllImport;
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public unsafe interface IVideoStreamDecoder : IDisposable
{
    public ImageFormat OutputImageFormat { get; }
    public void SendBytes(byte[] bytes);
    public void SendBytes(byte[] bytes, long ptsTicks);
    public void SendFrame(Ref<IVideoFrame> videoFrame);
    public FFEncoderCodecContext.ReceivePacketResultEnum ReceiveVideoFrame(out Ref<IVideoFrame>? avFrameRef, TimeSpan? timeOverride = null);
}
