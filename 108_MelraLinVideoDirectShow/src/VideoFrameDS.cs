/*
 * Video frame for the DirectShow path: passes the image, timing, transforms and interlace options
 * to VideoFrameBase using the MediaTypeDS's ImageMediaType, and keeps that MediaTypeDS with the
 * sample's sync-point, discontinuity and preroll flags.
 */
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.DirectShow;

public sealed class VideoFrameDS : VideoFrameBase
{
    public VideoFrameDS(
      Ref<NativeImage> image,
      MediaTypeDS mediaType,
      TimeSpan mediaTimeStart,
      TimeSpan mediaTimeEnd,
      ImageProcessingTransforms processingTransforms,
      InterlaceOptions interlaced,
      bool isSync,
      bool isDisc,
      bool isPreRoll)
      : base(image, mediaType.ImageMediaType, mediaTimeStart, mediaTimeEnd, processingTransforms, interlaced)
    {
        this.MediaTypeDS = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
        this.IsSyncPoint = isSync;
        this.IsDiscontinuity = isDisc;
        this.IsPreRoll = isPreRoll;
    }

    /// <summary>
    /// These sample flags are settable, so they can be changed after construction.
    /// </summary>
    public bool IsDiscontinuity { get; set; }
    public bool IsPreRoll { get; set; }
    public bool IsSyncPoint { get; set; }
    public MediaTypeDS MediaTypeDS { get; }
}
