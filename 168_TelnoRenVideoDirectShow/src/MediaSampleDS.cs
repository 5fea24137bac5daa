using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow
{
    /// <summary>
    /// A media sample that came out of a DirectShow graph: the frame with its DirectShow media
    /// type and the sample flags the graph set on it.
    /// </summary>
    public class MediaSampleDS : MediaSample, IVideoFrameDS
    {
        public MediaTypeDS MediaTypeDS { get; set; }

        public bool IsSyncPoint { get; set; }

        public bool IsDiscontinuity { get; set; }

        public bool IsPreroll { get; set; }
    }
}
