/*
 * Exposes a capture device's DirectShow video source, with events that pass the VideoSource when
 * the device is lost and when it is found again.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IGraphCaptureDevice
    {
        event Action<VideoSource> DeviceLost;
        event Action<VideoSource> DeviceFoundAgain;

        VideoSourceDirectShow VideoSource { get; }
    }

}
