/*
 * Captures video from several sources. Sources are added or removed, and each gets separate
 * encoding and buffering endpoints. The service then buffers and captures a time range into a
 * destination file. Per-source lifecycle and statistics come from the inherited configuration
 * service. Events report the start of a capture, an abort, saved files, completion, buffering
 * changes, lost and recovered devices, per-source encoding progress and readiness to capture.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Passes subscribers a dictionary that maps each captured VideoSource to a string, its entry
    /// in the saved result.
    /// </summary>
    public delegate void CaptureSavedDelegate(IDictionary<VideoSource, string> captureFiles);

    public delegate void CaptureCompleteDelegate(IList<VideoSource> captureDone);

    /// <summary>
    /// Null is 0, so it is the default of an unset CaptureStateEnum.
    /// </summary>
    public enum CaptureStateEnum
    {
        Null,
        Stopped,
        Buffering,
        Capturing
    }

    public interface IVideoCaptureService
        : IVideoConfigurationService
    {

        string DestinationFileName { get; set; }

        bool IsBuffering { get; }
        bool IsCapturing { get; }

        void AddVideoSource(VideoSource videoSourceFilter);
        void RemoveVideoSource(VideoSource videoSourceFilter);
        void RemoveAllVideoSources();


        /// <summary>
        /// Each source has two endpoint roles, encoding and buffering, set by separate calls.
        /// </summary>
        void SetVideoEncodingElement(VideoSource videoSource, IVideoEndpoint element);
        void SetVideoBufferingElement(VideoSource videoSource, IVideoEndpoint element);

        /// <summary>
        /// Takes a start and an end TimeSpan that bound the capture.
        /// </summary>
        void StartCapture(TimeSpan timeStart, TimeSpan timeEnd);

        void StartAll();
        void StopAll();

        event Action CaptureStart;
        event Action CaptureAborted;

        event CaptureSavedDelegate CaptureSaved;

        event CaptureCompleteDelegate CaptureComplete;

        event Action<bool> BufferingChanged;

        event Action<VideoSource> DeviceLost;
        event Action<VideoSource> DeviceFoundAgain;

        /// <summary>
        /// Progress is pushed per source as a double here. GetEncodingProgress below returns the
        /// same kind of value for a single source on request.
        /// </summary>
        event Action<VideoSource,double> EncodingProgressChanged;
        void AbortCapture();

        event Action<Boolean> ReadyToCaptureChanged;
        void SetPrioritizedVideoSource(VideoSource videoSourcePrioritized);
        double GetEncodingProgress(VideoSource videoSource);
    }
}
