/*
 * Concrete video frame whose media type is read from the image it wraps, so callers pass only the
 * image, times, transforms and interlacing.
 */
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Common;

public sealed class VideoFrame : VideoFrameBase
{
    public VideoFrame(Ref<NativeImage> image,
        TimeSpan mediaTimeStart = default,
        TimeSpan mediaTimeEnd = default,
        ImageProcessingTransforms processingTransforms = null,
        InterlaceOptions interlaced = default)
        : base(image, image.Value.MediaType, mediaTimeStart,mediaTimeEnd, processingTransforms, interlaced)
    {
    }
}
