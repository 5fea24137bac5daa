using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow
{
    /// <summary>
    /// An endpoint a DirectShow graph delivers frames to (frame collectors, thumbnail grabbers),
    /// which can be told to stop taking frames.
    /// </summary>
    public interface IVideoEndpointDS : IVideoEndpoint
    {
        bool RenderingEnabled { get; set; }
    }
}
