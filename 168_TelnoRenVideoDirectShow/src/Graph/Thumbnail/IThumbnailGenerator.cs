/*
 * Declares capturing a bitmap frame from a video file at a relative position.
 */
using System.Drawing;

namespace TelnoRen.Video.DirectShow.Graph.Thumbnail
{
    public interface IThumbnailGenerator
    {
        Bitmap GetThumbnailAtPosition(string fileName, double percentPos);
    }
}
