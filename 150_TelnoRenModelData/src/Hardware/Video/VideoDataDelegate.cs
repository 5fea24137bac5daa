/*
 * Declares callback signatures for handing over a list of video clips or a single clip.
 */
using TelnoRen.Model.Persistence.DB.Entities;
using System.Collections.Generic;
namespace TelnoRen.Model.Data.Hardware.Video
{
    public delegate void VideoDataDelegate(IList<VideoClip> videoClips);
    public delegate void VideoClipDelegate(VideoClip clip);
}
