using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Encoder;

namespace MelraLin.Video.Filtering;

/// <summary>
///     Note: By definition, all our video filtering pipelines have the same input format because they filter frames from
///     the input MP4 video.
///     We need to decode to BGRA. Then we can convert annex-b H264 to BGRA for Yolo. Then we can convert to NV12 or YUV444
///     for H264/H265 encoding
/// </summary>
public static class VideoFilterChain
{
  /// <summary>
  /// For Dx interop, we need CPU BGRA frames.
  /// </summary>
  /// <param name="decoder"></param>
  /// <param name="imageFramesFormat"></param>
  public static void CheckAndCreateDecoderIfNeeded(ref IVideoStreamDecoder? decoder, ImageMediaType imageFramesFormat)
  {
    var inputPixelFormat = imageFramesFormat.ImageFormat.PixelFormat;
    // Only encoded inputs are decoded. Raw pixel formats go straight to the filter graph without a
    // decoder.
    var needDecoder = CheckNeedDecoder(inputPixelFormat);

    // Check if we need decoder for the current pipeline
    if (needDecoder)
    {
      // Note: Always follow this pattern, never create the new decoder before disposing the old one.
      if (!IsDecoderFor(decoder, inputPixelFormat))
      {
        decoder?.Dispose();

        // Create a new decoder with forced AnnexB
        decoder = new VideoStreamDecoder(VideoStreamDecoder.GetCodecId(inputPixelFormat));
        DecoderInputFormats.AddOrUpdate(decoder, inputPixelFormat);
      }
    }
    else
    {
      // Release current decoder
      decoder?.Dispose();
      // Clearing the reference lets a later call with an encoded format create a fresh decoder.
      decoder = null;
    }
  }

  /// <summary>
  /// For FFmpeg filtering, we need BGRA frames (FFmpeg->OpenCV)
  /// </summary>
  /// <param name="decoder"></param>
  /// <param name="imageFramesFormat"></param>
  /// <param name="outMediaType"></param>
  public static void CheckAndCreateDecoderIfNeeded(ref IVideoStreamDecoder? decoder, ImageMediaType imageFramesFormat, out ImageMediaType outMediaType)
  {
    var inputPixelFormat = imageFramesFormat.ImageFormat.PixelFormat;
    var needDecoder = CheckNeedDecoder(inputPixelFormat);

    // Check if we need decoder for the current pipeline
    if (needDecoder)
    {
      // Note: Always follow this pattern, never create the new decoder before disposing the old one.
      if (!IsDecoderFor(decoder, inputPixelFormat))
      {
        decoder?.Dispose();

        // Create a new decoder with forced AnnexB
        decoder = new VideoStreamDecoder(VideoStreamDecoder.GetCodecId(inputPixelFormat));
        DecoderInputFormats.AddOrUpdate(decoder, inputPixelFormat);
      }
      // The output takes the decoder's pixel format but keeps the input's size, flip flag and
      // pixel aspect ratio.
      outMediaType = ImageMediaType.Cache.CreateCached(decoder.OutputImageFormat, imageFramesFormat.Size, imageFramesFormat.IsFlipped, imageFramesFormat.PixelAR);
    }
    else
    {
      // Release current decoder
      decoder?.Dispose();
      decoder = null;
      // Without a decoder, the output format is the input format unchanged.
      outMediaType = ImageMediaType.Cache.CreateCached(imageFramesFormat.ImageFormat, imageFramesFormat.Size, imageFramesFormat.IsFlipped, imageFramesFormat.PixelAR);      
    }
  }

  /// <summary>
  ///   Determines whether a decoder is needed for the specified pixel format.
  /// </summary>
  public static bool CheckNeedDecoder(ImagePixelFormatEnum pixelFormat)
  {
    switch (pixelFormat)
    {
      // H.264 and H.265 in Annex B form, plus MJPEG, are the only formats that need decoding.
      // Every other format returns false.
      case ImagePixelFormatEnum.EncodedH264AnnexB:
      case ImagePixelFormatEnum.EncodedH265AnnexB:
      case ImagePixelFormatEnum.EncodedMJPEG:
        return true;

      default:
        return false;
    }
  }

  private static readonly ConditionalWeakTable<IVideoStreamDecoder, object> DecoderInputFormats = new();

  private static bool IsDecoderFor([NotNullWhen(true)] IVideoStreamDecoder? decoder, ImagePixelFormatEnum pixelFormat)
  {
    // A decoder this helper did not create (e.g. one handed in by the caller) is kept.
    return decoder is not null && (!DecoderInputFormats.TryGetValue(decoder, out var format) || format.Equals(pixelFormat));
  }
}
