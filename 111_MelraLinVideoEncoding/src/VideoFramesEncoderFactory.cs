using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Encoding;

public sealed class VideoFramesEncoderFactory(VideoFilterChainFactory videoFilterChainFactory)
{
    private readonly VideoFilterChainFactory _videoFilterChainFactory = videoFilterChainFactory;

    private static bool CanUsePassthrough(ImageMediaType mediaType, ImageProcessingTransforms? transforms,
        FFEncoderOptions encoderOptions, bool scaleToRemoveNonSquarePixels)
    {
        // Passthrough is refused whenever non-square pixels must be scaled away.
        if (scaleToRemoveNonSquarePixels)
        {
            Log.Video.Debug("Passthrough rejected: scaleToRemoveNonSquarePixels=true");
            return false;
        }

        var inputFormat = mediaType.ImageFormat;
        // Only the pixel format has to match here, not the whole format.
        var formatSupported = encoderOptions.AcceptedVideoFormats.Any(f => f.PixelFormat == inputFormat.PixelFormat);
        if (!formatSupported)
        {
            Log.Video.Debug($"Passthrough rejected: format {inputFormat.PixelFormat} not accepted by encoder {encoderOptions.VideoAvCodecName}");
            return false;
        }

        // rawvideo only needs a matching pixel format. Transforms are not checked for it.
        if (encoderOptions.VideoAvCodecName == "rawvideo")
        {
            return true;
        }

        // Null transforms count as passthrough. Only transforms that change the image refuse it.
        if (transforms is not null && !transforms.IsPassthrough)
        {
            Log.Video.Debug($"Passthrough rejected: transforms.IsPassthrough={transforms.IsPassthrough}");
            return false;
        }

        return true;
    }
}
