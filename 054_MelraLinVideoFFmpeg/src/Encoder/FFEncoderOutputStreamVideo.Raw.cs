using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.FFmpeg.Encoder.Profiles;

namespace MelraLin.Video.FFmpeg.Encoder;

/// <summary>
/// A video stream that is written as packets that are already encoded (FFEncoder.AddRawVideoStream),
/// or, through the public constructor, encoded here first.
/// </summary>
public sealed unsafe partial class FFEncoderOutputStreamVideo : IFFStreamRaw
{
    /// <summary>
    /// Makes the stream and describes the input video in its codec parameters: uncompressed frames
    /// of the input's size, pixel format and pixel aspect. An encoder (the public constructor)
    /// replaces these with its own.
    /// </summary>
    internal FFEncoderOutputStreamVideo(int id, FFEncoderAVFormatContext outputContext, Core.ImageMediaType inputMediaType,
        AVRational timebase, FFEncoderOptions encoderOptions)
        : base(id, outputContext, timebase)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);

        var pixelAspect = inputMediaType.PixelAR;
        Stream->sample_aspect_ratio = new AVRational { num = pixelAspect.Numerator, den = pixelAspect.Denominator };

        var parameters = Stream->codecpar;
        parameters->codec_type = AVMediaType.AVMEDIA_TYPE_VIDEO;
        parameters->codec_id = AVCodecID.AV_CODEC_ID_RAWVIDEO;
        parameters->width = inputMediaType.Size.Width;
        parameters->height = inputMediaType.Size.Height;
        parameters->format = (int)FFmpegPixelFormatHelper.GetFFmpegFormat(inputMediaType.ImageFormat.PixelFormat);
        parameters->sample_aspect_ratio = Stream->sample_aspect_ratio;
    }
}
