/*
 * Defines a frame capture source that is also a view endpoint and disposable. It is opened,
 * started, paused, stopped and closed, and it reports a time offset and time base for its media
 * samples. It exposes its VideoSource, configurator and statistics, and events for losing and
 * finding the device.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoFrameCaptureSource
        : IVideoViewEndpoint, IDisposable
    {
        TimeSpan MediaSamplesTimeOffset { get; }
        TimeBaseEnum MediaSamplesTimeType { get; }

        void Open();
        void Start();
        void Stop();
        void Pause();

        void Close();

        /// <summary>
        /// IsOpen is a method, while IsStarted below is a property.
        /// </summary>
        Boolean IsOpen();

        VideoSource VideoSource { get; }

        event Action<VideoSource> DeviceFoundAgain;
        event Action<VideoSource> DeviceLost;

        Boolean IsStarted { get; }

        IVideoSourceConfigurator GetConfig();

        VideoSourceStatistics GetVideoSourceStatistics();
    }
}
