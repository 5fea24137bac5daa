/*
 * Holds the frame size of a video source format.
 */
using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core.Video;

public class VideoSourceFormat
{
    public Size Size { get; set; }
}
