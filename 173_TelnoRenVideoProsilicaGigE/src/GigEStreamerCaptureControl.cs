/*
 * Drives capture from one GigE camera through a delegate queue: the outer control queues work with
 * BeginInvoke or Invoke, and the nested wrapper holds the streamer, the encoder and the state
 * flags. Construction queues Create without waiting, so the streamer exists only once that call
 * has run, and Dispose goes through the same queue. Callers reach the wrapper through the
 * BufferingCapture and CaptureWindow proxies that ThreadSafeWrapper builds. StartCapture passes a
 * time window to EncdeFramesFromBuffer, and HandlePostCapture returns the encoding frames to the
 * streamer, disposes the encoder and raises the completion events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using DirectShowLib;

using TelnoRen.Common;
using TelnoRen.Common.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Video.DirectShow;
using TelnoRen.Video.DirectShow.ControlClasses;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Prosilica.GigE
{
    public partial class GigEStreamerCaptureControl : SuperDelegateQueue, IVideoCapture, IDisposable
    {
        private readonly GigEStreamerCaptureControlControlWrapper _controlWrapper;
        private ISCLogger _logger;
        private readonly IVideoSource _videoSource;

        private IBufferingCapture _bufferingCapture;
        private ICaptureWindow _captureWindow;

        #region Events

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nothing is subscribed.
        /// </summary>
        public event Action<IVideoError> Error = delegate { };
        public event Action<IVideoCapture> ReadyToCapture = delegate { };
        public event Action<IVideoCapture> PreparingForCapture = delegate { };
        public event Action<IVideoCapture> EncodingStarting = delegate { };
        public event Action<IVideoCapture, double> EncodingProgress = delegate { };
        public event Action<IVideoCapture, IVideoSource> EncodingComplete = delegate { };
        public event Action<IVideoCapture, IVideoSource, string> EncodingSaved = delegate { };
        public event Action<IVideoSource> DeviceLost = delegate { };
        public event Action<IVideoSource> DeviceFoundAgain = delegate { };

        #endregion
        
        #region Constructor, Dispose()
        
        public GigEStreamerCaptureControl(LoggingService service, IReferenceClock clock, IVideoSource videoSource)
        {
            _videoSource = videoSource;

            _controlWrapper = new GigEStreamerCaptureControlControlWrapper(this, clock);

            _logger = service.CreateLogger(this);
            // Create is queued rather than called, so the constructor returns before the camera
            // streamer is built; the logger is created first because Create stores it for the
            // wrapper.
            BeginInvoke((Action<ISCLogger, uint>) _controlWrapper.Create, _logger, _videoSource.GigECameraId);
        }

        public void Dispose()
        {
            // Disposal runs through the queue like Create instead of running directly on the
            // caller.
            Invoke((Action)Internal_Dispose);
        }

        #endregion
        
        #region Properties

        public IVideoSource VideoSource
        {
            get { return _videoSource; }
        }
        
        public IBufferingCapture BufferingCapture
        {
            // The proxy is built on first access and cached; ThreadSafeWrapper exposes the
            // wrapper's IBufferingCapture members through it together with this queue.
            get { return _bufferingCapture ??
                            (_bufferingCapture =
                                    ThreadSafeWrapper.Wrapper.Create(typeof(IBufferingCapture), _controlWrapper, this)
                                        as IBufferingCapture); }
        }

        public ICaptureWindow CaptureWindow
        {
            get { return _captureWindow ??
                         (_captureWindow = ThreadSafeWrapper.Wrapper.Create(typeof(ICaptureWindow), _controlWrapper, this)
                                               as ICaptureWindow); }
        }

        #endregion
        
        #region SuperDelegateQueue

        // one time cleanup
        void Internal_Dispose()
        {
            // The streamer and encoder are released through the wrapper before the base queue is
            // disposed.
            _controlWrapper.Dispose();
            base.Dispose();
        }
        
        #endregion

        public partial class GigEStreamerCaptureControlControlWrapper : IGraphCaptureToFile, IBufferingCapture, IDisposable, ICaptureWindow
        {
            private readonly IReferenceClock _clock;
            private readonly GigEStreamerCaptureControl _owner;

            private bool _buffering;
            private bool _capturing;
            private bool _created;
            private bool _disposing;
            private DSGraphEncodeFramesControl _encoder;
            private IList<VideoFramePsGigE> _encodingFrames;
            private GigEStreamer _gigeStreamer;
            private IVideoElementWPF _videoElementBuffering;
            private IVideoElementWPF _videoElementEncoding;

            private readonly object _releaseThreadLock = new object();
            /// <summary>
            /// HandlePostCapture reads this to decide whether to restart buffering, and
            /// StartCapture clears it.
            /// </summary>
            private bool _bufferingStoppedForCapture;
            private ISCLogger _logger;

            /// <summary>
            /// The thread started in StartBuffering writes this and leaves it true during its
            /// three-second wait; volatile keeps those writes visible to other threads.
            /// </summary>
            private volatile bool _alerting;

            public GigEStreamerCaptureControlControlWrapper(GigEStreamerCaptureControl owner, IReferenceClock clock)
            {
                _owner = owner;
                _clock = clock;
            }

            public void Dispose()
            {
                // Create must have run first, since _logger is assigned only there.
                _logger.Debug("GigeStreamerCaptureControl.Dispose()");
                // Under the lock, _disposing is set and Destroy releases the frames, streamer and
                // encoder; then a full collection runs and waits for finalizers before Dispose
                // returns.
                lock (_releaseThreadLock)
                {
                    _disposing = true;
                    Destroy();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            public bool IsBuffering
            {
                get { return _buffering; }
            }

            public bool IsCapturing
            {
                get { return _capturing; }
            }

            [Synchronization(SynchronizationType.Synchronous)]
            public void StartBuffering()
            {
                _logger.Debug("GigeStreamerCaptureControl.StartBuffering()");
                try
                {
                    _gigeStreamer.Start();
                    _buffering = true;

                    // The events are raised on a new thread, not the caller's: PreparingForCapture
                    // at once, then ReadyToCapture after a 3000 ms pause following the streamer
                    // start.
                    new Thread(() =>
                                   {
                                       _alerting = true;
                                       _owner.PreparingForCapture(_owner);
                                       Thread.Sleep(3000);
                                       _owner.ReadyToCapture(_owner);
                                       _alerting = false;
                                   }).Start();
                }
                catch (Exception ex)
                {
                    // A start failure is logged and swallowed, leaving _buffering unchanged and
                    // raising no events.
                    Log.Debug("GigeStreamerCaptureControl.StartBuffering: failed to start buffering: {0}", ex);
                }
            }

            [Synchronization(SynchronizationType.Synchronous)]
            public void StopBuffering()
            {
                _logger.Debug("GigeStreamerCaptureControl.StopBuffering()");
                try
                {
                    // _buffering is cleared only when Stop succeeds; a failure is logged and not
                    // rethrown.
                    _gigeStreamer.Stop();
                    _buffering = false;
                }
                catch (Exception ex)
                {
                    Log.Debug("GigeStreamerCaptureControl.StartBuffering: Failed to stop buffering: {0}", ex);
                }
            }

            [Synchronization(SynchronizationType.Synchronous)]
            public void StartCapture(TimeSpan timeStart, TimeSpan timeEnd)
            {
                _logger.Debug("GigeStreamerCaptureControl.StartCapture()");
                // _bufferingStoppedForCapture resets to false, so HandlePostCapture restarts
                // buffering only if something sets it again in the meantime.
                _capturing = true;
                _bufferingStoppedForCapture = false;
                EncdeFramesFromBuffer(timeStart, timeEnd);                    
            }

            [Synchronization(SynchronizationType.Synchronous)]
            public void AbortCapture()
            {
                _logger.Debug("GigeStreamerCaptureControl.AbortCapture()");
                // The encoder is disposed before its output file is deleted and before its frames
                // go back to the streamer, and _capturing is cleared last.
                DisposeUtils.Dispose(ref _encoder);
                File.Delete(DestinationFileName);
                _gigeStreamer.ReleaseFrames(_encodingFrames);
                _capturing = false;
            }

            [Synchronization(SynchronizationType.Synchronous)]
            public string DestinationFileName { get; set; }

            #region Helpers

            private void HandlePostCapture()
            {
                _logger.Debug("GigeStreamerCaptureControl.HandlePostCapture()");
                // Buffering restarts only when the flag is already set.
                if (_bufferingStoppedForCapture)
                {
                    _bufferingStoppedForCapture = true;
                    StartBuffering();
                }

                // need to release frames bfor we cleanup encoder      
                _gigeStreamer.ReleaseFrames(_encodingFrames);
                DisposeUtils.Dispose(ref _encoder);

                // Listeners receive EncodingComplete, then EncodingSaved with DestinationFileName,
                // then ReadyToCapture.
                _owner.EncodingComplete(_owner, _owner._videoSource);
                _owner.EncodingSaved(_owner, _owner._videoSource, DestinationFileName);
                _owner.ReadyToCapture(_owner);
            }

            #endregion

            public void Create(ISCLogger logger, uint cameraId)
            {
                // Because of the _created guard, repeated calls do nothing until Destroy clears
                // the flag.
                if (!_created)
                {
                    _logger = logger;
                    _logger.Debug("GigeStreamerCaptureControl.Create()");
                    _gigeStreamer = new GigEStreamer(700, logger, _owner, cameraId);
                    // The clock is assigned before Init, so the streamer already has it when it
                    // initializes.
                    _gigeStreamer.SystemClock = _clock;
                    _gigeStreamer.Init();
                    _created = true;
                }
            }            

            private void Destroy()
            {
                _logger.Debug("GigeStreamerCaptureControl.Destroy()");
                if (_created)
                {
                    // The encoding frames go back to the streamer before it is disposed, and
                    // _created is then reset so a later Create can rebuild it.
                    _gigeStreamer.ReleaseFrames(_encodingFrames);
                    DisposeUtils.Dispose(ref _gigeStreamer);
                    DisposeUtils.Dispose(ref _encoder);
                    _created = false;
                }
            }
            
            #region Helpers
            
            [Synchronization(SynchronizationType.Synchronous)]
            public void SetVideoElementEncoding(IVideoElement videoElement)
            {
                // Elements that are not IVideoElementWPF leave the field null, and WPF elements
                // have Flip turned off.
                _videoElementEncoding = videoElement as IVideoElementWPF;
                if (_videoElementEncoding != null)
                {
                    _videoElementEncoding.Flip = false;
                }
            }

            #endregion
        }
    }
}
