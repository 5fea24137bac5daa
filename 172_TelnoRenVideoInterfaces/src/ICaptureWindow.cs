/*
 * Declares two calls that hand a window an IVideoEndpoint, one for buffering and one for encoding.
 */
namespace TelnoRen.Video.Interfaces
{
    public interface ICaptureWindow
    {
        void SetVideoElementBuffering(IVideoEndpoint videoElement);
        void SetVideoElementEncoding(IVideoEndpoint videoElement);
    }
}
