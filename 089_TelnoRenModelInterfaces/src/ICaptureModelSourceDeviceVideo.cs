/*
 * Video capture device source that also has an interval. Separate methods attach the sinks for
 * buffering and for encoding.
 */
using MelraLin.Video.Core;

namespace TelnoRen.Model.Interfaces
{
    public interface ICaptureModelSourceDeviceVideo : ICaptureModelSourceDevice, ICaptureModelSourceInterval
    {
        IVideoDeviceModelDevice VideoDevice { get; }
        void SetVideoBufferingElement(IMediaSinkConsumer sink);
        void SetVideoEncodingElement(IMediaSinkConsumer sink);
    }
}
