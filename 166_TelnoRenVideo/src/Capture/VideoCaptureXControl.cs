/*
 * Keeps a rolling buffer of recent video frames from a DirectShow frame source and, on request,
 * encodes a chosen time window from that buffer into a file on a background thread. The outer
 * dispatcher class owns one nested VideoCaptureX instance, creates its graph on the dispatcher
 * thread and exposes it through Wrapper.Create objects and forwarded events. The expected order is
 * StartBuffering, then waiting for ReadyToCaptureChanged(true), which a 50 ms recurring timer
 * raises once the buffer spans more than 3 s, then StartCapture. Most failures fire an error and
 * call Destroy, which tears everything down and clears _created so the next Create rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
using TelnoRen.Video.DirectShow;
using TelnoRen.Video.DirectShow.Graph.CaptureX;
using TelnoRen.Video.DirectShow.Graph.Encoding;
using TelnoRen.Video.DirectShow.Graph.FrameSource;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Capture
{
    /// <summary>
    /// Every event except Error starts with an empty delegate, so the nested class can invoke it
    /// without a null check. Error stays null until someone subscribes, which is why FireError and
    /// ReleaseFromBuffer test it first.
    /// </summary>
    public class VideoCaptureXControl : CustomDispatcher, IVideoCapture
    {
        private readonly ISCLogger _logger;
        private readonly LoggingService _loggingService;
        private readonly VideoCaptureX _wrapper;
        /// <summary>
        /// Cached by the BufferingCapture property on first read.
        /// </summary>
        private IBufferingCapture _bufferingCapture;
        /// <summary>
        /// Cached by the CaptureWindow property on first read.
        /// </summary>
        private ICaptureWindow _captureWindow;

        /// <summary>
        /// A null loggingService is replaced with a new LoggingService, while clock is passed on as
        /// given, even when null. videoSource must not be null, because the nested constructor
        /// reads videoSource.Options.VideoDelay. The Invoke call runs Create on the dispatcher, so
        /// the recurring timer and the frame source are set up there before the constructor
        /// returns.
        /// </summary>
        public VideoCaptureXControl(IVideoSource videoSource, LoggingService loggingService = null, IPrecisionClock clock = null)
        {
            VideoSource = videoSource;
            _loggingService = loggingService ?? new LoggingService();
            _logger = Log.Video;

            _wrapper = new VideoCaptureX(_loggingService, this, clock, videoSource);
            Invoke(new Action(_wrapper.Create), new object[0]);
        }

        public IVideoSource VideoSource { get; set; }

        public event Action<IVideoError> Error;

        public event Action<IVideoCapture, bool> ReadyToCaptureChanged = delegate { };

        public event Action<IVideoCapture> EncodingStarting = delegate { };

        public event Action<IVideoCapture, double> EncodingProgress = delegate { };

        public event Action<IVideoCapture, IVideoSource> EncodingComplete = delegate { };

        public event Action<IVideoCapture, IVideoSource, string> EncodingSaved = delegate { };

        public event Action<IVideoSource> DeviceLost = delegate { };

        public event Action<IVideoSource> DeviceFoundAgain = delegate { };

        public event Action<IVideoCapture, bool> BufferingChanged = delegate { };

        public IBufferingCapture BufferingCapture
        {
            // Built once from the nested instance and this control. If the `as` cast yields null,
            // nothing is cached and the next read tries again.
            get { return _bufferingCapture ?? (_bufferingCapture = Wrapper.Create(typeof(IBufferingCapture), _wrapper, this) as IBufferingCapture); }
        }

        public ICaptureWindow CaptureWindow
        {
            get { return _captureWindow ?? (_captureWindow = Wrapper.Create(typeof(ICaptureWindow), _wrapper, this) as ICaptureWindow); }
        }

        public bool Prioritized { get; set; }
        /// <summary>
        /// Posts the Error event asynchronously through BeginInvoke. The error is dropped when
        /// nobody has subscribed.
        /// </summary>
        public void FireError(IVideoError error)
        {
            if (Error != null)
                BeginInvoke(Error, new object[] { error });
        }

        /// <summary>
        /// Exceptions the dispatcher catches are turned into an Error event, and false is returned
        /// to the base class.
        /// </summary>
        protected override bool HandleException(Exception e)
        {
            FireError(new VideoError(e));
            return false;
        }

        /// <summary>
        /// The nested instance is torn down synchronously on the dispatcher thread before the base
        /// dispatcher disposes itself.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            Invoke(new Action(InternalDispose), new object[0]);
            base.Dispose(isDisposing);
        }

        private void InternalDispose()
        {
            _wrapper.Dispose();
            VideoSource = null;
        }

        /// <summary>
        /// Implements the buffering, capture and preview interfaces over one frame source and one
        /// frame collector, which are rebuilt after each Destroy.
        /// </summary>
        public class VideoCaptureX : IGraphCaptureToFile, IBufferingCapture, ICaptureWindow
        {
            #region Privates

            private const bool PauseBufferingWhenDoingCapture = true;
            private readonly IPrecisionClock _clock;
            /// <summary>
            /// Held for the whole of each ReleaseFromBuffer run, so capture threads never overlap.
            /// </summary>
            private readonly object _releaseThreadLock = new object();
            private readonly ISCLogger _logger;
            private readonly LoggingService _loggingService;
            private readonly VideoCaptureXControl _owner;
            private bool _abortCapture;
            /// <summary>
            /// Set once the capture thread has paused buffering, so it knows to restart buffering
            /// after encoding.
            /// </summary>
            private bool _bufferingPausedForCapture;
            private DateTime _bufferingStartedTime;
            private bool _cameraLost;
            /// <summary>
            /// True only while ReleaseFromBuffer holds _releaseThreadLock. AbortCapture is ignored
            /// at other times.
            /// </summary>
            private bool _canAbortCapture;
            private DateTime _captureStartedTime;
            /// <summary>
            /// Guards Create against building a second frame source. Destroy clears it.
            /// </summary>
            private bool _created;
            /// <summary>
            /// Set by Dispose so that a capture thread which has not yet entered
            /// ReleaseFromBuffer's body returns at once.
            /// </summary>
            private bool _disposing;
            private DSGraphFrameSource _dsgraphFrameSource;
            private DSGraphEncodeFrames _encoder;
            private IVideoEndPoint _encodingElement;
            /// <summary>
            /// The frames handed to the current encoder. They are released and set to null in
            /// ReleaseFromBuffer's finally block.
            /// </summary>
            private IList<MediaSampleDS> _encodingFrames;
            /// <summary>
            /// Stops the timer from announcing readiness more than once per buffering session. It
            /// is reset whenever IsReadyToCapture goes false.
            /// </summary>
            private bool _hasFiredReadyToCapture;
            /// <summary>
            /// Records that DestinationFileName was filled with a temp name for this capture, so it
            /// can be cleared afterwards.
            /// </summary>
            private bool _generatedFileName;
            /// <summary>
            /// Taken by the timer callback and by Destroy, so a tick in progress finishes before
            /// the timer is removed.
            /// </summary>
            private readonly object _threadAlertLock = new object();
            
            private Thread _releaseThread;
            /// <summary>
            /// Serialises StopBuffering, Destroy and the timer's inspection of the ring buffer.
            /// Monitor locks are re-entrant, so Destroy can call StopBuffering while holding it.
            /// </summary>
            private readonly object _syncRoot = new object();
            private VideoFrameCollector _videoFrameCollector;
            private TimeSpan _bufferTime;
            /// <summary>
            /// Cleared by Destroy so that a timer tick arriving after removal returns without
            /// touching disposed objects.
            /// </summary>
            private bool _runAlertThread;
            private bool _readyToCapture;
            /// <summary>
            /// Identifier returned by AddRecurringTimer. It is 0 when no timer is registered.
            /// </summary>
            private int _readyToCaptureAlertTimerCookie;

            #endregion Privates

            #region Constructors

            /// <summary>
            /// The ring buffer length is fixed at 7 s here. SyncCorrection comes from the source's
            /// VideoDelay option and shifts frame timestamps against trigger times throughout.
            /// </summary>
            public VideoCaptureX(LoggingService loggingService, VideoCaptureXControl videoCaptureXControl, IPrecisionClock clock, IVideoSource videoSource)
            {
                _owner = videoCaptureXControl;
                _loggingService = loggingService;
                _logger = Log.Video;
                _clock = clock;
                _bufferTime = 7.s();
                VideoSource = videoSource;
                SyncCorrection = VideoSource.Options.VideoDelay;

                _logger.Info("VideoCaptureX: SyncCorrection: " + SyncCorrection);
            }


            #endregion Constructors

            #region Properties

            /// <summary>
            /// Subtracted from frame MediaTimeStart values and added to trigger times in
            /// ReleaseFromBuffer, so both sides line up in the same time base.
            /// </summary>
            public TimeSpan SyncCorrection { get; private set; }

            private IVideoSource VideoSource { get; set; }
            
            #endregion Properties

            #region Methods

            #region Public

            [Synchronization(SynchronizationType.ControlBeginInvoke)]
            public void StartBuffering()
            {
                if (IsBuffering) return;

                _logger.Debug("VideoCaptureX.StartBuffering");

                try
                {
                    Create();

                    _dsgraphFrameSource.Start();

                    // Capacity in frames is the frame rate times the buffer length, rounded up.
                    // For example, 29.97 fps × 7 s = 209.79, which gives 210 frames.
                    var newBufferCapacity = (int) Math.Ceiling(_dsgraphFrameSource.FrameRate * _bufferTime.TotalSeconds);
                    _logger.Info("VideoCaptureX.StartBuffering: Resizing ring buffer to " + newBufferCapacity + " frames");
                    _videoFrameCollector.Resize(newBufferCapacity);

                    IsBuffering = true;
                    _bufferingStartedTime = DateTime.Now;
                    _bufferingPausedForCapture = false;
                    _abortCapture = false;
                    _cameraLost = false;

                    _owner.BufferingChanged(_owner, true);
                    // Forces readiness false, which also clears _hasFiredReadyToCapture, so the
                    // timer must see more than 3 s of fresh frames before announcing readiness
                    // again.
                    IsReadyToCapture = false;

                    _logger.Info("VideoCaptureX.StartBuffering: Buffering started / Source graph running");
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureX.StartBuffering failed " + e);

                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            protected bool IsReadyToCapture
            {
                get { return _readyToCapture; }
                // ReadyToCaptureChanged is raised only on a real change, and on whatever thread
                // performs the set, including the capture thread.
                set
                {
                    if (_readyToCapture == value) return;

                    _readyToCapture = value;
                    if (!value)
                        _hasFiredReadyToCapture = false;

                    _owner.ReadyToCaptureChanged(_owner, value);
                }
            }

            [Synchronization(SynchronizationType.ControlBeginInvoke)]
            public void StopBuffering()
            {
                _logger.Debug("VideoCaptureX.StopBuffering");

                lock (_syncRoot)
                {
                    if (!IsBuffering) return;

                    try
                    {
                        if (IsCapturing)
                        {
                            try
                            {
                                AbortCapture();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (_dsgraphFrameSource != null)
                            _dsgraphFrameSource.Stop();

                        _videoFrameCollector.Clear();

                        IsBuffering = false;
                        _abortCapture = false;
                        _cameraLost = false;
                        IsReadyToCapture = false;
                        _owner.BufferingChanged(_owner, false);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("VideoCaptureX.StopBuffering failed: " + e);

                        IsBuffering = false;
                        _owner.FireError(new VideoError(e));
                        Destroy();
                    }
                }
            }

            [Synchronization(SynchronizationType.ControlBeginInvoke)]
            public void StartCapture(TimeSpan timeStart, TimeSpan timeEnd)
            {
                if (IsCapturing)
                {
                    _logger.Info("VideoCaptureX.StartCapture: Tried to StartCapture when already capturing");
                    return;
                }
                if (!IsReadyToCapture)
                {
                    _logger.Info("VideoCaptureX.StartCapture: Tried to StartCapture when not ready to capture");
                    return;
                }
                _logger.Debug("VideoCaptureX.StartCapture");

                try
                {
                    if (!IsBuffering)
                        throw new Exception("VideoCaptureX.StartCapture: Tried to StartCapture when not buffering");
                    if (_cameraLost)
                        throw new Exception("VideoCaptureX.StartCapture: Tried to StartCapture when camera lost");

                    // Clearing readiness here rejects further StartCapture calls until the capture
                    // thread sets it back after encoding.
                    IsReadyToCapture = false;

                    // With no destination set, a temp file name is used for this capture only.
                    _generatedFileName = DestinationFileName == null;
                    if (DestinationFileName == null)
                    {
                        // GetTempFileName creates an empty file and returns its path.
                        // ReleaseFromBuffer clears the name again afterwards, so the next capture
                        // gets a new one.
                        DestinationFileName = System.IO.Path.GetTempFileName();
                        _logger.Debug("VideoCaptureX.StartCapture: No destination filename set, using Path.GetTempFileName()");
                    }

                    _logger.Info("VideoCaptureX.StartCapture: Starting capture to file: " + DestinationFileName);

                    // IsCapturing is set before the thread starts, so a second StartCapture in the
                    // meantime is refused.
                    IsCapturing = true;
                    _abortCapture = false;
                    _captureStartedTime = DateTime.Now;

                    _logger.Debug("VideoCaptureX.StartCapture: Capture starting / starting encoding graph");

                    // The encoding work runs on its own thread, so this dispatcher call returns
                    // immediately.
                    _releaseThread = new Thread(() => ReleaseFromBuffer(timeStart, timeEnd)) {Name = "VideoCaptureX: Frame encoding thread"};
                    _releaseThread.Start();
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureX.StartCapture failed: " + e);
                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            private void HandleReadyToCaptureAlertTimer()
            {
                lock (_threadAlertLock)
                {
                    if (!_runAlertThread) return;

                    if (!IsBuffering || _cameraLost || _hasFiredReadyToCapture ||
                        DateTime.Now - _bufferingStartedTime <= 3.s()) return;

                    lock (_syncRoot)
                    {
                        try
                        {
                            if (_videoFrameCollector.MemRingBuffer.QueueSize > 0)
                            {
                                var bufferCapacity = _videoFrameCollector.MemRingBuffer.QueueCapacity;
                                var bufferSize = _videoFrameCollector.MemRingBuffer.QueueSize;

                                // Subtracting SyncCorrection from both ends cancels out in diff,
                                // so it only shifts the logged start and end values.
                                var start = _videoFrameCollector.MemRingBuffer.GetQueueCopy().Min(a => a.MediaTimeStart) - SyncCorrection;
                                var end = _videoFrameCollector.MemRingBuffer.GetQueueCopy().Max(a => a.MediaTimeStart) - SyncCorrection;
                                var diff = end - start;
                                // Total is the frame count times the frame duration. For example,
                                // 100 frames × 33.3 ms = 3.33 s, which passes the 3 s test.
                                var total = TimeSpan.FromMilliseconds(_videoFrameCollector.MemRingBuffer.QueueSize * _dsgraphFrameSource.TimePerFrame.TotalMilliseconds);

                                if (diff > 3.s() && total > 3.s())
                                {
                                    _logger.Debug("VideoCaptureX: ReadyToCaptureChanged, Video buffer, size: {0}/{1}, start/end: {2} {3}, bufferDiff {4}, bufferTotal {5}", bufferSize, bufferCapacity, start, end, diff, total);
                                    // Readiness is set through BeginInvoke on the dispatcher. The
                                    // flag on the following line is set at once, so later ticks do
                                    // not queue a second post before that one runs.
                                    _owner.BeginInvoke(new Action(() =>
                                                     {
                                                         IsReadyToCapture = true;
                                                     }), new object[0]);
                                    _hasFiredReadyToCapture = true;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors here are only logged, and the next tick tries again.
                            _logger.Error("VideoCaptureX: Failed to log buffer details before ReadyToCaptureChanged: " + e);
                        }
                    }
                }
            }

            [Synchronization(SynchronizationType.ControlBeginInvoke)]
            public void AbortCapture()
            {
                if (!IsCapturing)
                {
                    _logger.Info("VideoCaptureX.AbortCapture: Tried AbortCapture when not capturing");
                    return;
                }

                if (!_canAbortCapture)
                {
                    _logger.Info("VideoCaptureX.AbortCapture: Tried AbortCapture but _canAbortCapture is not true");
                    return;
                }

                try
                {
                    _abortCapture = true;
                    if (_encoder != null)
                        _encoder.Stop();

                    ThreadHelper.TryWaitThenAbortThread(_releaseThread);

                    IsCapturing = false;
                    if (IsBuffering)
                    {
                        StopBuffering();
                        StartBuffering();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureX.AbortCapture failed: " + e);
                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            /// <summary>
            /// Reads the frame source directly, so it needs Create to have run and no Destroy
            /// since.
            /// </summary>
            public double FrameRate { get { return _dsgraphFrameSource.FrameRate; } }

            /// <summary>
            /// Null means each capture writes to a fresh temp file.
            /// </summary>
            public string DestinationFileName { get; set; }

            /// <summary>
            /// Builds the graph if needed and attaches the element as a preview of the live source.
            /// </summary>
            public void SetVideoElementBuffering(IVideoEndPoint videoElement)
            {
                Create();
                _dsgraphFrameSource.AddVideoWindow(videoElement);
            }

            /// <summary>
            /// The element is kept and attached to each encoder that ReleaseFromBuffer builds.
            /// </summary>
            public void SetVideoElementEncoding(IVideoEndPoint videoElement)
            {
                Create();
                _encodingElement = videoElement;
            }

            /// <summary>
            /// _disposing is set before teardown so a capture thread that has not yet started its
            /// body bails out.
            /// </summary>
            public void Dispose()
            {
                _disposing = true;
                Destroy();
            }

            /// <summary>
            /// Does nothing once built. It replaces any earlier alert timer with a new 50 ms one
            /// before setting _runAlertThread, so repeated Create calls after Destroy do not stack
            /// timers. Only the DirectShow device, DirectShow file and GigE types get a frame
            /// source. Firewire and every other type throw ArgumentOutOfRangeException before
            /// _created is set.
            /// </summary>
            public void Create()
            {
                if (_created) return;

                _owner.RemoveRecurringTimer(_readyToCaptureAlertTimerCookie);
                _readyToCaptureAlertTimerCookie = 0;
                _readyToCaptureAlertTimerCookie = _owner.AddRecurringTimer(TimeExtensions.ms(50), HandleReadyToCaptureAlertTimer);
                _runAlertThread = true;
                

                _videoFrameCollector = new VideoFrameCollector(_loggingService);
                switch (VideoSource.Type)
                {
                    case VideoSourceType.DirectShowCaptureDevice:
                    case VideoSourceType.DirectShowFile:
                    case VideoSourceType.GigE:
                        _dsgraphFrameSource = new DSGraphFrameSource(_owner, _owner, _loggingService, VideoSource, _clock);
                        _dsgraphFrameSource.SetFrameCollector(_videoFrameCollector);
                        _dsgraphFrameSource.DeviceFoundAgain += HandleDeviceFoundAgain;
                        _dsgraphFrameSource.DeviceLost += HandleDeviceLost;
                        _dsgraphFrameSource.GraphEvent += HandleFrameSourceGraphEvent;
                        break;
                    case VideoSourceType.Firewire:
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                _created = true;
            }

            /// <summary>
            /// Every other graph event code is ignored.
            /// </summary>
            private void HandleFrameSourceGraphEvent(IGraph arg1, DirectShowLib.EventCode arg2)
            {
                // If we get a GraphEvent with ErrorAbort, then we know it's not capturing anymore
                if (arg2 == DirectShowLib.EventCode.ErrorAbort)
                {
                    IsReadyToCapture = false;
                }
            }

            /// <summary>
            /// Ignored unless buffering. Marking the camera lost makes StartCapture refuse and
            /// makes the timer hold off readiness until buffering restarts.
            /// </summary>
            private void HandleDeviceLost(IVideoSource sourceDevice)
            {
                if (!IsBuffering) return;
                
                _cameraLost = true;
                IsReadyToCapture = false;

                _owner.DeviceLost(sourceDevice);
            }

            /// <summary>
            /// Called while not on the dispatcher thread, Destroy only queues itself, so
            /// _cameraLost is reset and DeviceFoundAgain is raised before the teardown actually
            /// runs.
            /// </summary>
            private void HandleDeviceFoundAgain(IVideoSource sourceDevice)
            {
                if (!IsBuffering) return;

                // Just tear on down and let it fire off another request to buffer
                // Use the logic that happens when we start buffering, this way we don't need to handle it twice
                Destroy();
                _cameraLost = false;

                _owner.DeviceFoundAgain(sourceDevice);
            }

            [Synchronization(SynchronizationType.ControlBeginInvoke)]
            public void PauseBuffering()
            {
                _logger.Info("VideoCaptureX.PauseBuffering");

                try
                {
                    Create();

                    if (_dsgraphFrameSource != null)
                        _dsgraphFrameSource.Stop();

                    IsBuffering = false;
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureX.PauseBuffering: failed: " + e);

                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            #endregion Public
            
            /// <summary>
            /// Runs on the capture thread. It maps the trigger window into frame time, waits for
            /// the buffer to cover it, pauses buffering, encodes the selected frames, raises
            /// completion events and then restarts buffering. Any exception reports Error directly
            /// on this thread and calls Destroy.
            /// </summary>
            private void ReleaseFromBuffer(TimeSpan timeStart, TimeSpan timeEnd)
            {
                if (_disposing) return;

                lock (_releaseThreadLock)
                {
                    _canAbortCapture = true;

                    try
                    {
                        var bufferCapacity = _videoFrameCollector.MemRingBuffer.QueueCapacity;
                        var bufferSize = _videoFrameCollector.MemRingBuffer.QueueSize;
                        _logger.Debug("VideoCaptureX.GetFramesAndDeliver: Buffer size: {1}/{0}", bufferCapacity, bufferSize);

                        var sourceGraphStart = _dsgraphFrameSource.StartTime;
                        // Example: with StartTime 100 s, trigger 130–135 s and SyncCorrection 0.2
                        // s, the frames sought run from 30.2 s to 35.2 s.
                        var start = timeStart - sourceGraphStart + SyncCorrection;
                        var end = timeEnd - sourceGraphStart + SyncCorrection;
                        var diff = timeEnd - timeStart;
                        _logger.Debug("VideoCaptureX.GetFramesAndDeliver: Video trigger start/end: {0} {1}, total: {2}", start, end, diff);


                        var bufferStart = _videoFrameCollector.MemRingBuffer.GetQueueCopy().Min(a => a.MediaTimeStart) - SyncCorrection;
                        var bufferEnd = _videoFrameCollector.MemRingBuffer.GetQueueCopy().Max(a => a.MediaTimeStart) - SyncCorrection;
                        var bufferDiff = (bufferEnd - bufferStart);
                        var total = TimeSpan.FromMilliseconds(_videoFrameCollector.MemRingBuffer.QueueSize * _dsgraphFrameSource.TimePerFrame.TotalMilliseconds);
                        _logger.Debug("VideoCaptureX.GetFramesAndDeliver: Video buffer  start/end: {0} {1},  bufferDiff {2}, bufferTotal {3}",
                                      bufferStart, bufferEnd, bufferDiff, total);

                        // If the buffer spans more than zero but less than 5 s, this sleeps for
                        // the current span, so a 2 s span means a 2 s sleep. Otherwise, if the
                        // newest frame is before the requested end, it sleeps for the gap, so 33.0
                        // s against 35.2 s means 2.2 s.
                        if (bufferDiff < 5.s() && bufferDiff > TimeSpan.Zero)
                        {
                            _logger.Debug("VideoCaptureX.GetFramesAndDeliver: Sleeping for {0} to let buffer fill to 5s duration", bufferEnd - bufferStart);
                            Thread.Sleep(bufferEnd - bufferStart);
                        }
                        else if (bufferEnd < end)
                        {
                            // sleep until we're at end
                            _logger.Debug("VideoCaptureX.GetFramesAndDeliver: Sleeping for {0} to let end of buffer fill", end - bufferEnd);
                            Thread.Sleep(end - bufferEnd);   
                        }
                        // The bounds are read again because frames kept arriving during the sleep.
                        bufferStart = _videoFrameCollector.MemRingBuffer.GetQueueCopy().Min(a => a.MediaTimeStart) - SyncCorrection;
                        bufferEnd = _videoFrameCollector.MemRingBuffer.GetQueueCopy().Max(a => a.MediaTimeStart) - SyncCorrection;

                        // A window that starts before the oldest buffered frame throws, which
                        // skips encoding and leads to Destroy through the outer catch.
                        if (start < bufferStart)
                            throw new VideoException(string.Format("VideoCaptureX.GetFramesAndDeliver: Triggered too early, buffer is missing {0} time at start", bufferStart - start));

                        #region Capture

                        // Stopping the source keeps new frames from pushing the requested ones out
                        // of the ring while they are being encoded.
                        PauseBuffering();
                        _bufferingPausedForCapture = true;

                        try
                        {
                            _encodingFrames = _videoFrameCollector.GetFramesFromQueue(start, end);
                            var stats = new VideoFramesStats(_encodingFrames);
                            _logger.Info(stats.Analysis);

                            // Any encoder left from an earlier capture is disposed before the new
                            // one is built.
                            DisposeUtils.Dispose(ref _encoder);
                            _encoder = new DSGraphEncodeFrames(_owner, _owner, _encodingFrames)
                                              {
                                                  ConvertPixelFormat = false,
                                                  OutputFilename = DestinationFileName,
                                                  Options = VideoSource.Options
                                              };

                            if (_encodingElement != null)
                                _encoder.AddVideoWindow(_encodingElement);

                            // Set by either the finished or the aborted event. The wait is skipped
                            // when an abort is already flagged, and a 30 s timeout only logs a
                            // warning.
                            var graphEncodingComplete = new ManualResetEvent(false);
                            _encoder.EncodingFinished += () => graphEncodingComplete.Set();
                            _encoder.EncodingAborted += () => graphEncodingComplete.Set();
                            _encoder.EncodingProgress += a => _owner.EncodingProgress(_owner, a);

                            _encoder.Run();
                            _owner.EncodingStarting(_owner);

                            if (!_abortCapture)
                            {
                                var now = DateTime.Now;
                                if (!graphEncodingComplete.WaitOne(30.s()))
                                {
                                    _logger.Warn("VideoCaptureX.ReleaseFromBuffer: Timed out while waiting for CaptureComplete after EOS, having waited {0}", DateTime.Now - now);
                                }
                            }
                        }
                        finally
                        {
                            // The graphs could refer to the frames in some way (they make a copy that's why we dispose the graph first)
                            DisposeUtils.Dispose(ref _encoder);
                            // This will release all the native memory directly
                            _videoFrameCollector.ReleaseFrames(_encodingFrames);
                            // Tell the collector that the list is empty, resets the drops and such
                            _encodingFrames = null;
                            _videoFrameCollector.Clear();

                            // Delete the file if the capture was aborted
                            if (_abortCapture)
                            {
                                // A failure to delete is logged and not rethrown, so the
                                // completion events below still fire.
                                try
                                {
                                    if (DestinationFileName != null && System.IO.File.Exists(DestinationFileName))
                                    {
                                        System.IO.File.Delete(DestinationFileName);
                                        _logger.Debug("VideoCaptureX.ReleaseFromBuffer: Deleted aborted file capture: " + DestinationFileName);
                                    }
                                }
                                catch
                                {
                                    _logger.Error("VideoCaptureX.ReleaseFromBuffer: After aborting capture, could not delete file: " + DestinationFileName);
                                }
                            }
                        }

                        // EncodingComplete fires even after an abort, while EncodingSaved fires
                        // only for a capture that was not aborted and has a file name.
                        _owner.EncodingComplete(_owner, _owner.VideoSource);
                        if (!_abortCapture && _owner.EncodingSaved != null && DestinationFileName != null)
                            _owner.EncodingSaved(_owner, _owner.VideoSource, DestinationFileName);

                        // Readiness is briefly true here. StartBuffering below sets it back to
                        // false, so the timer must announce it again after more than 3 s of new
                        // frames.
                        IsReadyToCapture = true;
                        _logger.Info("VideoCaptureX.ReleaseFromBuffer: Capture complete, processing time: " + (DateTime.Now - _captureStartedTime));
                        #endregion Capture

                        if (_bufferingPausedForCapture)
                        {
                            _bufferingPausedForCapture = false;
                            StartBuffering();
                        }

                        // The abort flag is cleared only on success. The error path leaves it to
                        // the next StartBuffering or StartCapture.
                        _abortCapture = false;
                    }
                    catch (Exception e)
                    {
                        _logger.Error("VideoCaptureX.ReleaseFromBuffer: Failed to release frames from buffer: " + e);
                        if (_owner.Error != null)
                            _owner.Error(new VideoError(e));
                        Destroy();
                    }
                    finally
                    {
                        // Runs on every path, so IsCapturing is cleared and a generated temp name
                        // is forgotten even after a failure.
                        IsCapturing = false;
                        if (_generatedFileName)
                        {
                            _generatedFileName = false;
                            DestinationFileName = null;
                        }
                    }

                    // Cleared while the lock is still held, so AbortCapture stops acting as soon
                    // as this run ends.
                    _canAbortCapture = false;
                }
            }

            private void Destroy()
            {
                if (_owner.InvokeRequired)
                {
                    _owner.BeginInvoke(new Action(Destroy), new object[0]);
                    return;
                }

                lock (_syncRoot)
                {
                    StopBuffering();

                    lock (_threadAlertLock)
                    {
                        _runAlertThread = false;
                        _owner.RemoveRecurringTimer(_readyToCaptureAlertTimerCookie);
                        _readyToCaptureAlertTimerCookie = 0;
                    }

                    if (_dsgraphFrameSource != null)
                    {
                        _dsgraphFrameSource.DeviceFoundAgain -= HandleDeviceFoundAgain;
                        _dsgraphFrameSource.DeviceLost -= HandleDeviceLost;
                        DisposeUtils.Dispose(ref _dsgraphFrameSource);
                    }
                    DisposeUtils.Dispose(ref _videoFrameCollector);

                    _cameraLost = false;
                    _created = false;
                }
            }


            #endregion Methods

            #region Implicits
            /// <summary>
            /// Both are set only inside this class. IsBuffering is false while the capture thread
            /// has paused the source.
            /// </summary>
            public bool IsBuffering { get; private set; }
            public bool IsCapturing { get; private set; }

            #endregion Implicits
        }
    }
}
