using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    /// <summary>
    /// A renderer that can deinterlace what it shows: InterlacedMode tells it how the input is
    /// interlaced, Deinterlace switches deinterlacing on where CanDeinterlace allows it.
    /// </summary>
    public interface IVideoRendererDeinterlace
    {
        VideoInterlacedMode InterlacedMode { get; set; }

        bool Deinterlace { get; set; }

        bool CanDeinterlace { get; }
    }
}
