using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow
{
    /// <summary>
    /// A video frame that carries the DirectShow media type it was delivered with, so a copy of it
    /// keeps that type.
    /// </summary>
    public interface IVideoFrameDS : IVideoFrame
    {
        MediaTypeDS MediaTypeDS { get; }
    }
}
