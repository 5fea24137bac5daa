/*
 * Creates an unloaded FFMS2 video player for each video file requested.
 */
using System.IO;
using MelraLin.Video.Core.Playback;

namespace MelraLin.Video.FFMS2;

public sealed class VideoPlayerFFMS2Factory : IVideoPlayerFFMS2Factory
{
    public IVideoPlayer Create(FileInfo videoClip)
    {
        return new VideoPlayerFFMS2(videoClip);
    }
}
