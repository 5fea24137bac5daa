/*
 * Video capture device model. Video sources are added or removed, buffering is started and
 * stopped, and a time interval is captured from the buffer or the capture is aborted. Display
 * endpoints can be attached to each source in buffering or encoding mode, and one source can be
 * given priority. Read-only flags report the readiness, buffering and capturing state.
 */
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Video.Interfaces;
using System;

namespace TelnoRen.Model.Interfaces
{
    public interface IVideoModel : IDataAgnosticDeviceModel, IDisposable
    {
        bool IsReadyToCapture { get; }
        bool IsBuffering { get; }
        bool Capturing { get; }
        bool Ready { get; }

        void StartBuffering();
        void StopBuffering();
        /// <summary>
        /// Takes a time interval to capture from the buffer.
        /// </summary>
        void CaptureFromBuffer(TimeInterval captureInterval);
        void AddVideoSource(VideoSource device);
        void SetVideoWindowBuffering(VideoSource videoSource, IVideoEndpoint videoElement);
        void SetVideoWindowEncoding(VideoSource videoSource, IVideoEndpoint videoElement);
        void RemoveAllVideoSources();
        void AbortCapture();
        void SetPrioritizedVideoSource(VideoSource videoSourcePrioritized);
    }
}
