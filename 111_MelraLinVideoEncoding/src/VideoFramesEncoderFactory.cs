/*
 * Builds a VideoFramesEncoder together with the filter chain that feeds it. When the source frames
 * can reach the encoder unchanged, it uses a passthrough chain. Otherwise it asks the injected
 * VideoFilterChainFactory for a chain that converts to the profile's accepted formats. The
 * returned encoder owns the chain, and if the encoder's constructor throws, the chain is disposed
 * here before the exception is rethrown.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.Filtering;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Encoding;

public sealed class VideoFramesEncoderFactory(VideoFilterChainFactory videoFilterChainFactory)
{
    private readonly VideoFilterChainFactory _videoFilterChainFactory = videoFilterChainFactory;

    /// <summary>
    /// An encoder for <paramref name="dstFile"/> with its own filter chain from the stream's media type (after
    /// <paramref name="transforms"/>) to a format the encoder profile accepts. Frames go through unchanged when the
    /// profile takes their pixel format and nothing changes the image (see CanUsePassthrough). Pixels that are not square
    /// are scaled square. The caller disposes the encoder, which disposes the chain.
    /// </summary>
    public VideoFramesEncoder CreateInstance(
        FileInfo dstFile,
        VideoFileContainerFormat? fileContainerFormat,
        VideoStreamSetup videoStreamSetup,
        AudioStreamSetup? audioStreamSetup,
        IVideoEncoderOptions encoderOptions,
        ImageProcessingTransforms? transforms = null,
        FilteringDebugSettings filterChainSettings = default,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
        SharpDX.DXGI.Adapter? adapter = null)
    {
        ArgumentNullException.ThrowIfNull(dstFile);
        ArgumentNullException.ThrowIfNull(videoStreamSetup);
        // Only FFmpeg encoder profiles are supported. Any other options type, or null, throws an
        // ArgumentException that names the type.
        var ffEncoderOptions = encoderOptions as FFEncoderOptions
            ?? throw new ArgumentException($"Encoder options of type {encoderOptions?.GetType().Name ?? "null"} are not an FFmpeg encoder profile", nameof(encoderOptions));

        var mediaType = videoStreamSetup.MediaType;
        // The pixel aspect ratio must be exactly 1.0 to count as square. A value such as 1.333
        // forces a scaling chain and is passed on as encodeWithAR false, while 1.0 keeps
        // passthrough possible and passes encodeWithAR true.
        var scaleToRemoveNonSquarePixels = (double)mediaType.PixelAR != 1.0;
        var outputFormats = ffEncoderOptions.AcceptedVideoFormats.ToArray();

        IVideoFilterChain videoFilterChain;
        if (CanUsePassthrough(mediaType, transforms, ffEncoderOptions, scaleToRemoveNonSquarePixels))
        {
            videoFilterChain = new VideoFilterChainPassthrough();
            // Null transforms are configured as ImageProcessingTransforms.Default.
            videoFilterChain.Configure(mediaType, transforms ?? ImageProcessingTransforms.Default, outputFormats);
        }
        else
        {
            videoFilterChain = _videoFilterChainFactory.Create(mediaType, transforms, scaleToRemoveNonSquarePixels, outputFormats,
                videoFilterProcessingStateModel, filterChainSettings, adapter, ffEncoderOptions);
        }

        try
        {
            return new VideoFramesEncoder(dstFile, fileContainerFormat, videoStreamSetup, audioStreamSetup, ffEncoderOptions, videoFilterChain,
                encodeWithAR: !scaleToRemoveNonSquarePixels, adapter: adapter);
        }
        catch
        {
            // The encoder constructor throws when none of the profile's formats matches the
            // chain's output. Without this catch, the chain would never be disposed.
            videoFilterChain.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The checks run in this order: non-square pixels, pixel format, the rawvideo shortcut, then
    /// transforms. Each rejection logs its reason at debug level.
    /// </summary>
    private static bool CanUsePassthrough(ImageMediaType mediaType, ImageProcessingTransforms? transforms,
        FFEncoderOptions encoderOptions, bool scaleToRemoveNonSquarePixels)
    {
        if (scaleToRemoveNonSquarePixels)
        {
            Log.Video.Debug("Passthrough rejected: scaleToRemoveNonSquarePixels=true");
            return false;
        }

        var inputFormat = mediaType.ImageFormat;
        // Only the pixel format is compared here, whereas the encoder constructor compares the
        // whole format while ignoring color.
        var formatSupported = encoderOptions.AcceptedVideoFormats.Any(f => f.PixelFormat == inputFormat.PixelFormat);
        if (!formatSupported)
        {
            Log.Video.Debug($"Passthrough rejected: format {inputFormat.PixelFormat} not accepted by encoder {encoderOptions.VideoAvCodecName}");
            return false;
        }

        // For rawvideo the transforms are never checked, so even non-passthrough transforms get
        // the passthrough chain.
        if (encoderOptions.VideoAvCodecName == "rawvideo")
        {
            return true;
        }

        // Null transforms count as passthrough.
        if (transforms is not null && !transforms.IsPassthrough)
        {
            Log.Video.Debug($"Passthrough rejected: transforms.IsPassthrough={transforms.IsPassthrough}");
            return false;
        }

        return true;
    }
}
