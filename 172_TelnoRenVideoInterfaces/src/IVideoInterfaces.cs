using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DirectShowLib;
using DirectX.Capture;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Records a chosen time range out of a running buffer, so buffering has to be started before
    /// StartCapture can pick frames from it.
    /// </summary>
    public interface IBufferingCapture
    {
        /// <summary>
        /// Starts the buffering process
        /// </summary>
        void StartBuffering();
        /// <summary>
        /// Stops the buffering process
        /// </summary>
        void StopBuffering();
        /// <summary>
        /// Will capture the selected frames
        /// </summary>
        void StartCapture(TimeSpan timeStart, TimeSpan timeEnd);
        /// <summary>
        /// Indicates if buffering is currently running
        /// </summary>
        bool IsBuffering { get; }
        /// <summary>
        /// Indicates if the Videofilter is currently capturing data
        /// </summary>
        bool IsCapturing { get; }
        /// <summary>
        /// Cancels the use of the capture filter
        /// </summary>
        void AbortCapture();
        /// <summary>
        /// FrameRate of the video source
        /// </summary>
         double FrameRate { get; }
        /// <summary>
        /// Destination filename for the video file capture
        /// </summary>
         string DestinationFileName { get; set;}
    }

    /// <summary>
    /// One capture device with its buffering and capture window; events carry the sender so one
    /// handler can serve several captures.
    /// </summary>
    public interface IVideoCapture : IDisposable
    {
        /// <summary>
        /// Reports errors from the capture as IVideoError.
        /// </summary>
        event Action<IVideoError> Error;
        event Action<IVideoCapture, bool> ReadyToCaptureChanged;

        event Action<IVideoCapture> EncodingStarting;
        event Action<IVideoCapture, double> EncodingProgress;
        /// <summary>
        /// EncodingComplete precedes EncodingSaved, which also supplies the saved file name.
        /// </summary>
        event Action<IVideoCapture, IVideoSource> EncodingComplete;
        event Action<IVideoCapture, IVideoSource, string> EncodingSaved;

        /// <summary>
        /// DeviceLost and DeviceFoundAgain name the source affected, so a listener can tell which
        /// device to resume.
        /// </summary>
        event Action<IVideoSource> DeviceLost;
        event Action<IVideoSource> DeviceFoundAgain;

        event Action<IVideoCapture, bool> BufferingChanged;

        IVideoSource VideoSource { get; }
        IBufferingCapture BufferingCapture { get; }
        ICaptureWindow CaptureWindow { get; }
        /// <summary>
        /// Marks this capture as the preferred one among several.
        /// </summary>
        bool Prioritized { get; set; }
    }

    public interface IVideoEndPointFramePtr : IVideoEndPoint
    {
        IVideoRendererFramePtr GetVideoRendererFramePtr();
    }

    /// <summary>
    /// Controls capture across several video sources at once; events carry no sender, and
    /// EncodingProgress names the source it refers to.
    /// </summary>
    public interface IVideoCaptureControl
    {
        double FrameRate { get; }
        /// <summary>
        /// Destination filename for the video file capture
        /// </summary>
        string DestinationFileName { get; set;}
        bool IsBuffering { get; }
        bool IsCapturing { get; }
        void AddVideoSource(IVideoSource videoSourceFilter);
        void RemoveAllVideoSources();
        /// <summary>
        /// Encoding and buffering endpoints are set per source, so each added source needs its own.
        /// </summary>
        void SetVideoEncodingElement(IVideoSource videoSource, IVideoEndPoint element);
        void SetVideoBufferingElement(IVideoSource videoSource, IVideoEndPoint element);
        void StartCapture(TimeSpan timeStart, TimeSpan timeEnd);
        void StartBuffering();
        void StopBuffering();
        event Action CaptureStart;
        event Action CaptureAborted;
        event CaptureSavedDelegate CaptureSaved;
        event CaptureCompleteDelegate CaptureComplete;
        event Action<bool> BufferingChanged;
        event Action<IVideoSource> DeviceLost;
        event Action<IVideoSource> DeviceFoundAgain;
        event Action<IVideoSource, double> EncodingProgress;
        void AbortCapture();
        event Action<bool> ReadyToCaptureChanged;
        /// <summary>
        /// Chooses which of the added sources takes priority.
        /// </summary>
        void SetPrioritizedVideoSource(IVideoSource videoSourcePrioritized);
    }

    public interface IVideoElementWPF : IVideoElement, IDisposable
    {
        System.Windows.Controls.Image Image { get; }
    }

    /// <summary>
    /// Where a graph delivers frames; RenderingEnabled switches drawing on and off without
    /// detaching the endpoint.
    /// </summary>
    public interface IVideoEndPoint
    {
        bool RenderingEnabled { get; set; }
        VideoRendererTypeEnum VideoRendererType { get; }
        IVideoElement VideoElement { get; }
    }

    /// <summary>
    /// Graph-level settings handed to preview and frame sources through ChangeVideoOptions.
    /// </summary>
    public interface IVideoOptions
    {
        TimeSpan VideoDelay { get; set; }
        VideoInterlacedMode InterlacedInputMode { get; set; }
        bool SaveInterlaced { get; }
        bool SaveRawFrames { get; set; }
        VideoResizeInfo ResizeSource { get; set; }
        VideoResizeInfo ResizeEncoding { get; set; }
        /// <summary>
        /// Shortcut over ResizeSource for an exact 50% resize.
        /// </summary>
        bool ResizeHalf { get; set; }

        bool SetMediaType { get; set; }
        /// <summary>
        /// Index into MediaTypes; it is only applied when SetMediaType is true.
        /// </summary>
        int MediaTypeIndex { get; set; }
        Dictionary<int, MediaTypeDS> MediaTypes { get; set; }
        Dictionary<int, VideoStreamConfigCaps> StreamConfigCapabilities { get; set; }
        bool EncodeWithGigESettings { get; set; }
        bool EncodeWithDeflickerFilter { get; set; }
    }

    public interface IVideoPreviewSource : IVideoViewEndpoint, IDisposable
    {
        void Start();
        void Stop();
        void Pause();
        IVideoSource VideoSource { get; }
        double FrameRate { get; }
        bool Running { get; }
        void ChangeVideoOptions(IVideoOptions options);
        /// <summary>
        /// Window handle used as owner for the source's configuration dialog.
        /// </summary>
        void ConfigureVideoSource(IntPtr windowHandle);
        void ConfigureVideoSourcePin(IntPtr windowHandle);
    }

    public interface IGraphPlaybackControl
    {
        double FrameRate { get; }
        /// <summary>
        /// This is the playback rate, it can also be used to control play, pause, slow motion, etc
        /// A rate of 0 will pause the video, a rate of 1 will play normal, other rates will play slow motion or fast
        /// </summary>
        double PlaybackRate { get; set; }
        /// <summary>
        /// This is the total play time of the file, this value is the end of the last video file sooner
        /// </summary>
        TimeSpan Duration { get; }
        /// <summary>
        /// This is the current playing time
        /// </summary>
        TimeSpan Position { get; set; }
        /// <summary>
        /// this is the object that is used to define the different start and stop times in the file list
        /// </summary>
        IVirtualTimeLine VirtualTimeLine { get; }
        /// <summary>
        /// Clips are addressed by index; the same index is used for seeking, closing and
        /// GetDurationForClip.
        /// </summary>
        void SetVideoFile(int index, System.IO.FileInfo filePath);
        System.IO.FileInfo GetVideoFile(int index);

        void SeekInFile(int index, TimeSpan time);
        void CloseVideoFile(int index);
        void CloseAllVideoFiles();
        void Play();
        void Pause();
        /// <summary>
        /// pauseOnFirstFrame keeps the first frame visible instead of leaving the display empty.
        /// </summary>
        void Stop(bool pauseOnFirstFrame);
        /// <summary>
        /// Negative values are expected to step backward.
        /// </summary>
        void StepFrames(int framesToStep);
        /// <summary>
        /// Returns the duration value that is calculated after resizing is done (if there is resizing).
        /// </summary>
        TimeSpan GetDurationForClip(int clip);
        /// <summary>
        /// StopSync and StartSync bracket work that needs clips decoupled from shared timing.
        /// </summary>
        void StopSync();
        void StartSync();
    }

    /// <summary>
    /// Sends frames to the collector set by SetFrameCollector; StartTime is where delivery began.
    /// </summary>
    public interface IGraphFrameSource : IVideoViewEndpoint
    {
        bool Running { get; }
        double FrameRate { get; }
        TimeSpan StartTime { get; }
        void SetFrameCollector(IVideoEndPoint videoEndPoint);
        void Start();
        void Stop();
        void Pause();
        void ChangeVideoOptions(IVideoOptions options);
        void ConfigureVideoSource(IntPtr windowHandle);
        void ConfigureVideoSourcePin(IntPtr windowHandle);
    }
}
