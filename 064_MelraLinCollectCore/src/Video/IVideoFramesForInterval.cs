using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Corresponds to one camera, applied to a Frame collection requested by a matcher.
/// </summary>
public interface IVideoFramesForInterval: IDisposable
{
    /// <summary>
    /// Reference-counted frames; disposing this object releases them.
    /// </summary>
    RefArray<IVideoFrame> VideoFrames { get; }
    VideoSource VideoSource { get; }
    /// <summary>
    /// Helper for working with the captured frames of this one camera.
    /// </summary>
    ICapturedVideoFramesHelper VideoFramesHelper { get; }
}
