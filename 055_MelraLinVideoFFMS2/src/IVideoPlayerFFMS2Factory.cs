/*
 * Declares a factory contract that builds an IVideoPlayer from one video file.
 */
using System.IO;
using MelraLin.Video.Core.Playback;

namespace MelraLin.Video.FFMS2;

public interface IVideoPlayerFFMS2Factory
{
    IVideoPlayer Create(FileInfo videoClip);
}
