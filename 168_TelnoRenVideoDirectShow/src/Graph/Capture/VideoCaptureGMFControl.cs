using System;
using System.Windows.Forms;
using DirectShowLib;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Definitions.TelnoRen;
using TelnoRen.Video.Interfaces;
using IVideoErrorOwner = TelnoRen.Video.Common.IVideoErrorOwner;
using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;

namespace TelnoRen.Video.DirectShow.Graph.Capture
{
    // This class sets up a graph consisting of two subgraphs, a capture graph and a render graph
    // The capturegraph taps the live video stream from the camera and buffers a configurable 
    // amount of frames in memory.  It can release the buffered video stream to the render graph.
    // The render graph consists of a filewriter/grabber to write the capture video to disk.
    // The capture graph and render graphs are connected with a smart tee called the GMF bridge
    // GMF provide directshow filters to help with clocking and buffering operations
    public sealed partial class VideoCaptureGMFControl : CustomDispatcher, IVideoCapture, IDisposable, IVideoErrorOwner
    {
        #region custom GMF window messages
        /// <summary>
        /// Constants are evaluated at compile time, so using WM_USER before its declaration is
        /// fine: 0x8000 + 100 = 32868.
        /// </summary>
        private const int MSG_ENDOFSEGMENT = WM_USER + 100;
        private const int WM_USER = 0x8000;
        #endregion

        private readonly DSGraphCaptureGMFInternal _wrapper;

        private IBufferingCapture _bufferingCapture;

        private ICaptureWindow _captureWindow;

        private IDirectshowClock _clock;

        private readonly ISCLogger _logger;
        private LoggingService _loggingService;
        public VideoCaptureGMFControl(IVideoSource videoSourceFilter, IPrecisionClock clock) : this(videoSourceFilter, null, clock)
        {
        }

        public VideoCaptureGMFControl(IVideoSource videoSourceFilter, LoggingService loggingService, IPrecisionClock clock)
        {
            _loggingService = loggingService ?? LoggingService.Default;
            _logger = _loggingService.CreateLogger("GMF");
            VideoSource = videoSourceFilter;
            // Any other clock leaves _clock null, and it is passed to the graphs as is.
            if (clock is IDirectshowClock)
            {
                _clock = (IDirectshowClock) clock;
            }
            else
            {
                _logger.Warn("VideoCaptureGMFControl: provided clock is null or does not support IDirectshowClock, creating own clock instead");
            }

            // Api requires us to call all filter graph functions on the same thread
            _wrapper = new DSGraphCaptureGMFInternal(_logger, this, VideoSource.SettingsCommon.VideoDelay);
            Invoke(new Action(_wrapper.Create));
        }

        #region Errors

        /// <summary>
        /// Events start with no-op delegates so they can be invoked without null checks. Error
        /// keeps a private field so the inner class can invoke it directly.
        /// </summary>
        private Action<IVideoError> _error = a => { };

        public event Action<IVideoError> Error
        {
            add { _error += value; }
            remove { _error -= value; }
        }

        public void FireError(IVideoError parseException)
        {
            BeginInvoke(_error, parseException);
        }

        protected override bool HandleException(Exception e)
        {
            _error(new VideoError(e));
            _logger.Debug(e);
            return false;
        }

        #endregion

        #region Capturing

        public event Action<IVideoCapture, bool> ReadyToCaptureChanged = (a, b) => { };
        public event Action<IVideoCapture, bool> BufferingChanged = (a, b) => { };
        public event Action<IVideoCapture> EncodingStarting = a => { };
        public event Action<IVideoCapture,IVideoSource,string> EncodingSaved = (a, b, c) => { };
        public event Action<IVideoCapture,IVideoSource> EncodingComplete = (a, b) => { };
        public event Action<IVideoCapture, double> EncodingProgress = (a, b) => { };
        public event Action<IVideoSource> DeviceLost = a => { };
        public event Action<IVideoSource> DeviceFoundAgain = a => { };
        #endregion

        #region Public

        public IVideoSource VideoSource { get; private set; }

        public bool Prioritized { get; set; }

        public IBufferingCapture BufferingCapture
        {
            get
            {
                // Created on first access and cached; calls go through ThreadSafeWrapper with this
                // dispatcher.
                return _bufferingCapture ??
                       (_bufferingCapture =
                        ThreadSafeWrapper.Wrapper.Create(typeof (IBufferingCapture), _wrapper, this) as IBufferingCapture);
            }
        }

        /// <summary>
        /// The only window allowed to render preview from this class
        /// </summary>
        public ICaptureWindow CaptureWindow
        {
            get
            {
                return _captureWindow ??
                       (_captureWindow = ThreadSafeWrapper.Wrapper.Create(typeof (ICaptureWindow), _wrapper, this) as
                                         ICaptureWindow);
            }
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    // Teardown runs on the dispatcher thread. Base disposal and IsDisposed are in
                    // finally, so they happen even if teardown throws, and a second call skips
                    // teardown.
                    Invoke(new Action(InternalDispose));
                }
            }
            finally
            {
                base.Dispose(isDisposing);
                IsDisposed = true;
            }
        }

        private void InternalDispose()
        {
            _wrapper.Dispose();
            _clock = null;
            VideoSource = null;
        }
    }
}
