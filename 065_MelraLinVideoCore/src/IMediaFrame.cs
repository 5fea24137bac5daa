using System;

namespace MelraLin.Video.Core;

/// <summary>
/// In a MediaFormat:
/// 
/// Video, Audio, Meta-Data is each Stream
/// A 'HD video' format contains one video stream, possibly stereo (one left, one right), possibly more streams for meta-data.
/// A 'MVC 3D video' format contains two 'left/right' video streams sequentially into one video with alternating frames, possibly more streams for meta-data.
/// A 'DCP 3D video' format contains two 'left/right' video streams 'sort of' simultaneously into one video, possibly more streams for meta-data.
/// Because of apps like Adobe After Effects, mono-ish streams together is weird: the fact we can export them to uncompressed AVIs makes me lose faith in the whole thing.
/// 
/// 3D media
///     DCP (3D Format designed for theaters) is stereo and run as a digital cinema will handle the correct loading of 3D media.
///     MVC (3D Codec by Sony allows 3D media to be sequentialized) is stereo in a decimatableway and will store the appropriate information in the data stream metadata.
///     
///     This means if you have a 3D file, it will by default play as a 2 frame stream: Left->Right->LeftRight->Left...etc. each frame is then decimatable so no info is lost from each eye (the color and resolution)
///     
/// In this format, each frame which is retreieved could be left or right, so we need a settable property to force the image to render one at a time, or to run in 3D mode where an action is taken in response to an updated image.
/// 
/// title card webm {1080p, 30 fps}.720p
/// title card webm {1080p, 30 fps}.720p.left
/// title card webm {1080p, 30 fps}.720p.right
/// title card webm {1080p, 30 fps}.720p.left.crop
/// title card webm {1080p, 30 fps}.720p.right.crop
/// </summary>
public interface IMediaFrame<out T>
{
    /// <summary>
    /// A frame covers the span from MediaTimeStart to MediaTimeEnd.
    /// </summary>
    TimeSpan MediaTimeEnd { get; }
    TimeSpan MediaTimeStart { get; }
    /// <summary>
    /// Covariant so a frame typed by a derived media type can stand in for its base.
    /// </summary>
    T         MediaType     { get; }
}
