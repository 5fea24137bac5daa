/*
 * Connects to one FlyCapture2 camera chosen by serial number. It configures the camera for
 * full-sensor RAW8 Format 7 capture with embedded frame data, then hands each retrieved frame to
 * an IVideoFrameCollector, stamped with the system clock. Create builds the driver contexts,
 * registers bus arrival and removal callbacks, and starts a background thread that keeps pulling
 * frames while IsStarted is true. The lifecycle runs Create, Open and Start, then back through
 * Stop, Close and Destroy, each guarded by a flag so a repeated call does nothing. Public calls
 * lock the instance, while the retrieve thread coordinates with Stop and Destroy through a
 * separate lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey.Error;
using TelnoRen.Video.PointGrey.Interop;
using Buffer = TelnoRen.Video.Common.Buffer;
using EndianSwap = MelraLin.Utils.Utils.EndianSwap;
using IVideoErrorOwner = TelnoRen.Video.Common.IVideoErrorOwner;
using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;

namespace TelnoRen.Video.PointGrey
{
    /// <summary>
    /// Monitor locks are reentrant, so Start may call Create and Open, and Close may call Stop, on
    /// the same thread without deadlock. Open, Start, Stop, Close and ShowConfigDialog log failures
    /// and report them through the owner's FireError instead of throwing to the caller.
    /// </summary>
    public class PointGreyStreamer : IVideoSourceStreamer
    {
        #region Fields

        /// <summary>
        /// True when the constructor made its own clock, so Destroy disposes only a clock this
        /// instance owns and leaves an injected one to its caller.
        /// </summary>
        private readonly bool _createdClockOurselves;
        private readonly ISCLogger _logger;
        private readonly IVideoErrorOwner _owner;
        /// <summary>
        /// Held by the retrieve thread around each frame retrieval; Stop and Destroy acquire it
        /// briefly to wait for a retrieval in progress before stopping capture or ending the loop.
        /// </summary>
        private readonly object _retriveLoopLock = new object();
        private readonly IVideoFrameCollector _videoFrameCollector;
        /// <summary>
        /// Set when the connected camera is removed while started and cleared when it arrives
        /// again; only in that case does an arrival restart capture.
        /// </summary>
        private bool _cameraLostWhenRunning;
        private bool _created;
        /// <summary>
        /// Hardware frame counter of the last retrieved frame, used to count gaps; null after Start
        /// and Stop, so the first frame of a run is never compared with an older one.
        /// </summary>
        private uint? _lastFrameCounter;
        private IntPtr _pContext;
        private IntPtr _pContextGige;
        /// <summary>
        /// Handles returned by callback registration, which Destroy needs to unregister the
        /// callbacks.
        /// </summary>
        private IntPtr _pRemovalCallbackHandle;
        private IntPtr _pArrivalCallbackHandle;
        /// <summary>
        /// The delegates are kept in fields so the garbage collector does not reclaim them while
        /// native code still holds their function pointers.
        /// </summary>
        private fc2BusEventCallback _arrivalCallback;
        private fc2BusEventCallback _removalCallback;
        private Thread _retrieveThread;
        /// <summary>
        /// Loop condition for the retrieve thread; set in Create and cleared by Destroy while it
        /// holds the retrieve lock.
        /// </summary>
        private bool _runRetrieveLoop;
        private IPrecisionClock _systemClock;

        #endregion

        #region Constructors

        public PointGreyStreamer(
            ISCLogger logger,
            IVideoErrorOwner owner,
            VideoSourcePointGrey videosource,
            IPrecisionClock systemClock,
            IVideoFrameCollector videoFrameCollector)
        {
            VideoSource = videosource;
            _logger = logger;
            _owner = owner;
            _videoFrameCollector = videoFrameCollector;
            // Each sample points into the driver's image, which RetrieveImage destroys once the
            // collector has it, so the collector copies it. Samples are stamped from the system
            // clock when retrieved; MediaSamplesTimeType reports SystemClock to match.
            _videoFrameCollector.Mode = VideoFrameCollectorModeEnum.CopyBufferDeepCopyToRingBuffer;

            // A null clock is replaced by a private system clock that this instance owns and later
            // disposes.
            if (systemClock == null)
            {
                _systemClock = new PrecisionClockSystemClock();
                _createdClockOurselves = true;
            }
            else
            {
                _systemClock = systemClock;
                _createdClockOurselves = false;
            }

            // Create is queued on the owner rather than run here, so the contexts may not exist
            // when the constructor returns; Start and ShowConfigDialog call Create themselves, and
            // its _created guard makes the extra calls harmless.
            _owner.BeginInvoke(new Action(Create), null);
        }

        #endregion

        #region Properties

        public VideoSourcePointGrey VideoSource { get; private set; }
        private fc2Format7ImageSettings Format7Settings { get; set; }
        private fc2CameraInfo CameraInfo { get; set; }

        #endregion

        #region Events

        public event Action<VideoSource> DeviceLost;
        public event Action<VideoSource> DeviceFoundAgain;

        #endregion

        #region Interface Implementation

        /// <summary>
        ///   Gets the max frame rate for the group of cameras these settings should apply to.
        /// </summary>
        /// <value> The max frame rate. </value>
        public double MaxFrameRate
        {
            // A fixed cap, not read from the camera.
            get { return 120; }
        }

        public double CurrentFrameRate
        {
            get
            {
                lock (this)
                {
					// Returns 0 instead of querying the driver while capture is stopped.
					if (!IsStarted)
						return 0.0;

                    var fc2FrameRate = new fc2Property { type = fc2PropertyType.FC2_FRAME_RATE };

                    // Reads the camera's frame rate property and returns its absValue; unlike the
                    // lifecycle methods, a driver error here is thrown to the caller.
                    var err = FlyCapture2_C.fc2GetProperty(_pContext, ref fc2FrameRate);
                    PointGreyError.ThrowExceptionForError(err);
                    return fc2FrameRate.absValue;
                }
            }
        }

        public bool IsOpen { get; private set; }
        public bool IsStarted { get; private set; }

        public TimeSpan MediaSamplesTimeOffset
        {
            // Zero because each sample's start time is already taken from the same system clock
            // that MediaSamplesTimeType names.
            get { return TimeSpan.Zero; }
        }

        public TimeBaseEnum MediaSamplesTimeType
        {
            get { return TimeBaseEnum.SystemClock; }
        }

        public void Dispose()
        {
            // Disposal tears down the whole session: the connection, the retrieve thread and both
            // driver contexts.
            Destroy();
        }

        public void Open()
        {
            lock (this)
            {
                if (IsOpen)
                    return;

                try
                {
                    var fc2Guid = new fc2PGRGuid();
                    // The identifier must be the camera's decimal serial number; uint.Parse throws
                    // on anything else, and that exception takes the same path as a driver
                    // failure.
                    var err = FlyCapture2_C.fc2GetCameraFromSerialNumber(
                        _pContext,
                        uint.Parse(VideoSource.Identifier),
                        ref fc2Guid);
                    PointGreyError.ThrowExceptionForError(err);

                    err = FlyCapture2_C.fc2Connect(_pContext, ref fc2Guid);
                    PointGreyError.ThrowExceptionForError(err);
                }
                catch (Exception ex)
                {
                    // On failure the partial connection is closed, the error is reported and
                    // IsOpen stays false; Start, which calls this, gets no exception from it.
                    _logger.ErrorFormat(
                        "PointGreyStreamer.Open failed\n" + ex);
                    Close();
                    _owner.FireError(new VideoError(ex));
                    return;
                }
                IsOpen = true;
            }
        }

        double imageTimeStampToSeconds(uint uiRawTimestamp)
        {
            uint uiCycleSeconds = (uiRawTimestamp >> 25) & 0x7F;
            uint uiCycleCount = (uiRawTimestamp >> 12) & 0x1FFF;
            uint uiCycleOffset = (uiRawTimestamp) & 0xFFF;

            return (double) uiCycleSeconds + ((double) uiCycleCount + (double) uiCycleOffset / 3072.0) / 8000.0;
        }

        public void Start()
        {
            lock (this)
            {
                if (IsStarted)
                    return;

                // Needed because the constructor only queues Create; Create logs its own failures
                // and does not throw.
                Create();

                try
                {
                    Open();

                    // Start capturing images
                    _logger.Debug("PointGreyStreamer.Start: restoring settings from channel 1");
                    // Loads the settings that ShowConfigDialog saves to memory channel 1, so user
                    // changes are in place before the mode is configured below.
                    var err = FlyCapture2_C.fc2RestoreFromMemoryChannel(_pContext, 1);
                    PointGreyError.ThrowExceptionForError(err);

                    var camInfo = new fc2CameraInfo();
                    err = FlyCapture2_C.fc2GetCameraInfo(_pContext, ref camInfo);
                    PointGreyError.ThrowExceptionForError(err);

                    if (camInfo.interfaceType == fc2InterfaceType.FC2_INTERFACE_GIGE)
                    {
                        uint numStreamChannels = 0;
                        err = FlyCapture2_C.fc2GetNumStreamChannels(_pContext, ref numStreamChannels);
                        PointGreyError.ThrowExceptionForError(err);
                        var channel = new fc2GigEStreamChannel();
                        err = FlyCapture2_C.fc2GetGigEStreamChannelInfo(_pContext, 0, ref channel);
                        PointGreyError.ThrowExceptionForError(err);

                        // If set restore from memory caused change to network settings
                        // need to refresh CameraInfo
                        FlyCapture2_C.fc2GetCameraInfo(_pContext, ref camInfo);
                    }
                    // CameraInfo keeps the values read after any GigE refresh; PrintCameraInfo
                    // only logs them.
                    CameraInfo = camInfo;
                    PrintCameraInfo(CameraInfo);

                    var fmt7Info = new fc2Format7Info();
                    var isSupported = 0;

                    // Query for available Format 7 modes
                    err = FlyCapture2_C.fc2GetFormat7Info(_pContext, ref fmt7Info, ref isSupported);
                    PointGreyError.ThrowExceptionForError(err);

                    // Both dimensions are rounded down to a multiple of 16 by subtracting the
                    // remainder; for example, 1288 by 964 becomes 1280 by 960, and a size already
                    // divisible by 16 is unchanged.
                    var maxHeight = fmt7Info.maxHeight;
                    // make v and w a multiple of 16, per pt grey documentation suggestion

                    maxHeight = maxHeight - maxHeight%16;
                    var maxWidth = fmt7Info.maxWidth;

                    maxWidth = maxWidth - maxWidth%16;
                    // Requests mode 0 over the whole rounded area from the origin, in RAW8 pixel
                    // format.
                    var fmt7ImageSettings = new fc2Format7ImageSettings
                                                {
                                                    height = maxHeight,
                                                    width = maxWidth,
                                                    mode = fc2Mode.FC2_MODE_0,
                                                    offsetX = 0,
                                                    offsetY = 0,
                                                    pixelFormat =
                                                        fc2PixelFormat.FC2_PIXEL_FORMAT_RAW8,
                                                };

                    var valid = false;
                    var fmt7PacketInfo =
                        new fc2Format7PacketInfo();

                    // Validation fills fmt7PacketInfo, whose recommended packet size is used when
                    // the settings are applied; an invalid result is thrown as
                    // VideoExceptionPointGrey.
                    err = FlyCapture2_C.fc2ValidateFormat7Settings(
                        _pContext,
                        ref fmt7ImageSettings,
                        ref valid,
                        ref fmt7PacketInfo);
                    PointGreyError.ThrowExceptionForError(err);

                    if (!valid)
                        throw new VideoExceptionPointGrey(err, "Format 7 settings are not valid for camera");

                    err = FlyCapture2_C.fc2SetFormat7ConfigurationPacket(
                        _pContext,
                        ref fmt7ImageSettings,
                        fmt7PacketInfo.recommendedBytesPerPacket);
                    PointGreyError.ThrowExceptionForError(err);

                    // Validate the settings to make sure that they are valid
                    uint packetSize = 0;
                    float percentage = 0f;
                    // Reads the accepted configuration back, so Format7Settings holds what the
                    // camera reports rather than only what was requested.
                    err = FlyCapture2_C.fc2GetFormat7Configuration(
                        _pContext,
                        ref fmt7ImageSettings,
                        ref packetSize,
                        ref percentage);
                    PointGreyError.ThrowExceptionForError(err);

                    Format7Settings = fmt7ImageSettings;

                    var embeddedInfo = new fc2EmbeddedImageInfo();
                    err = FlyCapture2_C.fc2GetEmbeddedImageInfo(_pContext, ref embeddedInfo);
                    PointGreyError.ThrowExceptionForError(err);

                    // Only timestamp, shutter and frame counter are embedded; RetrieveImage reads
                    // fixed offsets within the first 40 bytes of each image and relies on this
                    // selection.
                    embeddedInfo.timestamp.onOff = true;
                    embeddedInfo.gain.onOff = false;
                    embeddedInfo.shutter.onOff = true;
                    embeddedInfo.brightness.onOff = false;
                    embeddedInfo.exposure.onOff = false;
                    embeddedInfo.whiteBalance.onOff = false;
                    embeddedInfo.frameCounter.onOff = true;
                    embeddedInfo.strobePattern.onOff = false;
                    embeddedInfo.GPIOPinState.onOff = false;
                    embeddedInfo.ROIPosition.onOff = false;

                    // Tell the camera to embed the timestamp into the image
                    err = FlyCapture2_C.fc2SetEmbeddedImageInfo(_pContext, ref embeddedInfo);
                    PointGreyError.ThrowExceptionForError(err);

                    // get the config
                    var config = new fc2Config();
                    err = FlyCapture2_C.fc2GetConfiguration(_pContext, ref config);
                    PointGreyError.ThrowExceptionForError(err);

                    // The driver is given ten image buffers to hold frames until the retrieve
                    // thread takes them.
                    config.numBuffers = 10;
                    err = FlyCapture2_C.fc2SetConfiguration(_pContext, ref config);
                    PointGreyError.ThrowExceptionForError(err);

                    err = FlyCapture2_C.fc2StartCapture(_pContext);
                    PointGreyError.ThrowExceptionForError(err);
                    // Cleared so the first frame of this run sets the baseline instead of being
                    // compared with a counter from an earlier run.
                    _lastFrameCounter = null;

                    IsStarted = true;
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat(
                        "PointGreyStreamer.Start failed\n" + ex);
                    // The error is logged and reported; IsStarted is set only at the end of the
                    // try, so it remains false.
                    Stop();
                    _owner.FireError(new VideoError(ex));
                }
            }
        }

        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Lock)]
        public void Stop()
        {
            lock (this)
            {
                if (!IsStarted)
                    return;

                try
                {
                    // Cleared first so the retrieve loop stops calling RetrieveImage on its next
                    // pass.
                    IsStarted = false;

                    // Waiting up to 100 ms for the retrieve lock lets a retrieval already in
                    // progress finish before capture stops. The lock is released at once because
                    // only the wait matters, and a timeout logs a warning and stops anyway.
                    if (Monitor.TryEnter(_retriveLoopLock, 100.ms()))
                        Monitor.Exit(_retriveLoopLock);
                    else
                        _logger.WarnFormat(
                            "PointGreyStreamer.Stop: failed to retrieve loop lock");

                    var err = FlyCapture2_C.fc2StopCapture(_pContext);
                    PointGreyError.ThrowExceptionForError(err);
                    _lastFrameCounter = null;
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat(
                        "PointGreyStreamer.Stop failed:\n" + ex);
                    _owner.FireError(new VideoError(ex));
                }
            }
        }

        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Lock)]
        public void Close()
        {
            lock (this)
            {
                // Capture is stopped before disconnecting; Stop does nothing if it was not
                // running.
                Stop();

                try
                {
                    if (!IsOpen)
                        return;

                    var err = FlyCapture2_C.fc2Disconnect(_pContext);
                    PointGreyError.ThrowExceptionForError(err);
                    // IsOpen is cleared only after a successful disconnect, so after a failure it
                    // stays true and a later Close tries again.
                    IsOpen = false;
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat(
                        "PointGreyStreamer.Stop failed:\n" + ex);
                    _owner.FireError(new VideoError(ex));
                }
            }
        }

        #endregion

        #region Private Impl

        /// <summary>
        /// A failure here leaves _created false, so the next Start or ShowConfigDialog tries the
        /// whole creation again.
        /// </summary>
        private void Create()
        {
            lock (this)
            {
                if (_created)
                    return;

                try
                {
                    // Contexts are not created until the shared initialization succeeds; the
                    // exception thrown otherwise is caught below and only logged.
                    if (!PointGreyInitialize.Initialize())
                        throw new Exception("can not create when not initialized");

                    // Every camera call in this class and both callback registrations use this
                    // main context.
                    var error = FlyCapture2_C.fc2CreateContext(ref _pContext);
                    PointGreyError.ThrowExceptionForError(error);

                    error = FlyCapture2_C.fc2CreateGigEContext(ref _pContextGige);
                    PointGreyError.ThrowExceptionForError(error);

                    _arrivalCallback = HandleCameraConnected;
                    _removalCallback = HandleCameraDisconnected;
                    // The bus events call the handlers below with the event's serial number and
                    // may arrive on any thread, which is why the handlers check InvokeRequired.
                    error = FlyCapture2_C.fc2RegisterCallback(
                        _pContext,
                        _arrivalCallback,
                        fc2BusCallbackType.FC2_ARRIVAL,
                        IntPtr.Zero,
                        ref _pArrivalCallbackHandle);
                    PointGreyError.ThrowExceptionForError(error);

                    error = FlyCapture2_C.fc2RegisterCallback(
                        _pContext,
                        _removalCallback,
                        fc2BusCallbackType.FC2_REMOVAL,
                        IntPtr.Zero,
                        ref _pRemovalCallbackHandle);
                    PointGreyError.ThrowExceptionForError(error);

                    // The flag is set before the thread starts so its loop condition holds on the
                    // first check; as a background thread it does not keep the process alive.
                    _runRetrieveLoop = true;
                    _retrieveThread = new Thread(RetrieveImageLoop)
                                          {IsBackground = true, Name = "PointGreyStreamer Receive Thread"};
                    _retrieveThread.Start();
                    _created = true;
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat(
                        "PointGreyStreamer.Create failed\n" + ex);
                    Destroy();
                }
            }
        }

        /// <summary>
        /// Tears down in the reverse order of Create: it closes the camera, ends the retrieve loop,
        /// then releases the callbacks and contexts.
        /// </summary>
        private void Destroy()
        {
            lock (this)
            {
                if (!_created)
                    return;

                try
                {
                    Close();

                    // Clearing the flag under the retrieve lock means the loop sees it at its
                    // check inside the lock and exits instead of starting another retrieval.
                    if (Monitor.TryEnter(_retriveLoopLock, 100.ms()))
                        try
                        {
                            _runRetrieveLoop = false;
                        }
                        finally
                        {
                            Monitor.Exit(_retriveLoopLock);
                        }

                    ThreadHelper.TryWaitThenAbortThread(_retrieveThread);
                    _retrieveThread = null;

                    // The callbacks are unregistered through the context they were registered on,
                    // before that context is destroyed.
                    FlyCapture2_C.fc2UnregisterCallback(_pContext, _pArrivalCallbackHandle);
                    FlyCapture2_C.fc2UnregisterCallback(_pContext, _pRemovalCallbackHandle);
                    FlyCapture2_C.fc2DestroyContext(_pContext);
                    _pContext = IntPtr.Zero;

                    FlyCapture2_C.fc2DestroyContext(_pContextGige);
                    _pContextGige = IntPtr.Zero;
                    if (_createdClockOurselves)
                        DisposeUtils.Dispose(ref _systemClock);
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat(
                        "PointGreyStreamer.Destroy failed\n" + ex);
                }
            }
        }

        private void HandleCameraConnected(IntPtr pParameter, uint serialNumber)
        {
            // A callback on another thread posts itself to the owner's thread with the same
            // arguments, and the rest of the handler runs there.
            if (_owner.InvokeRequired)
            {
                _owner.BeginInvoke(new Action<IntPtr, uint>(HandleCameraConnected), new object[] {pParameter, serialNumber});
                return;
            }

            var camInfo = new fc2CameraInfo();

            // The event's serial number is compared with the camera this context is connected to,
            // so arrivals of other cameras are ignored; a driver error here is thrown out of the
            // handler.
            var err = FlyCapture2_C.fc2GetCameraInfo(_pContext, ref camInfo);
            PointGreyError.ThrowExceptionForError(err);

            if (serialNumber != camInfo.serialNumber || !_cameraLostWhenRunning)
                return;

            _cameraLostWhenRunning = false;
            // Start restores memory channel 1 and the Format 7 settings, so the returning camera
            // is configured as before.
            Start();

            if (DeviceFoundAgain != null)
                DeviceFoundAgain(VideoSource);
        }

        private void HandleCameraDisconnected(IntPtr pParameter, uint serialNumber)
        {
            if (_owner.InvokeRequired)
            {
                _owner.BeginInvoke(new Action<IntPtr, uint>(HandleCameraDisconnected), new object[] {pParameter, serialNumber});
                return;
            }

            var camInfo = new fc2CameraInfo();
            var fc2Error = FlyCapture2_C.fc2GetCameraInfo(_pContext, ref camInfo);
            PointGreyError.ThrowExceptionForError(fc2Error);

            // A removal only matters for this camera while capture runs; otherwise nothing changes
            // and no event is raised.
            if (serialNumber != camInfo.serialNumber || !IsStarted)
                return;

            _cameraLostWhenRunning = true;

            // Stop is queued on the owner, so it runs after this handler returns and after
            // DeviceLost has been raised.
            _owner.BeginInvoke(new Action(Stop), null);

            if (DeviceLost != null)
                DeviceLost(VideoSource);
        }

        /// <summary>
        /// Builds one multi-line message so the camera details appear together in Log.Video rather
        /// than in the injected logger.
        /// </summary>
        private static void PrintCameraInfo(fc2CameraInfo camInfo)
        {
            var sbuilder = new StringBuilder();
            sbuilder.Append("\n*** CAMERA INFORMATION ***\n");
            sbuilder.AppendFormat("Serial number - {0}\n", camInfo.serialNumber);
            sbuilder.AppendFormat("Camera model - {0}\n", camInfo.modelName);
            sbuilder.AppendFormat("Camera vendor - {0}\n", camInfo.vendorName);
            sbuilder.AppendFormat("Sensor - {0}\n", camInfo.sensorInfo);
            sbuilder.AppendFormat("Resolution - {0}", camInfo.sensorResolution);

            Log.Video.Info(sbuilder.ToString());
        }

        #endregion

        #region Private Impl: image processing

        /// <summary>
        /// Body of the retrieve thread: it pulls a frame on each pass while started and sleeps
        /// briefly otherwise.
        /// </summary>
        private void RetrieveImageLoop()
        {
            while (_runRetrieveLoop)
            {
                // The 100 ms timeout lets the loop go round and recheck _runRetrieveLoop while
                // Stop or Destroy holds the lock.
                if (Monitor.TryEnter(_retriveLoopLock, 100.ms()))
                {
                    try
                    {
                        // Rechecked inside the lock because Destroy clears the flag while holding
                        // it; breaking here still releases the lock through finally.
                        if (!_runRetrieveLoop)
                            break;

                        if (IsStarted)
                            try
                            {
                                RetrieveImage();
                            }
                            catch (Exception ex)
                            {
                                _logger.ErrorFormat(
                                    "PointGreyStreamer.RetrieveImageLoop: failed\n" + ex);
                                // A failed frame is reported as a driver problem, and the loop
                                // goes on to the next frame instead of ending the thread.
                                _owner.FireError(new VideoError(VideoErrorEnum.DriverProblem));
                            }
                    }
                    finally
                    {
                        Monitor.Exit(_retriveLoopLock);
                    }

                    // Free CPU when we are not receiving and spinning on retrieving frames.
                    if (!IsStarted)
                        Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Retrieves one frame, derives its duration and any drop count from the embedded data, and
        /// passes it to the collector before the driver image is freed.
        /// </summary>
        private void RetrieveImage()
        {
            fc2Error fc2Error;
            var image = new fc2Image();
            try
            {
                fc2Error = FlyCapture2_C.fc2CreateImage(ref image);
                PointGreyError.ThrowExceptionForError(fc2Error);

                fc2Error = FlyCapture2_C.fc2RetrieveBuffer(_pContext, ref image);
                PointGreyError.ThrowExceptionForError(fc2Error);

                // The start time is read right after the buffer arrives, so it marks retrieval on
                // the system clock rather than a camera time.
                var timespan = _systemClock.GetTimeSpan();

                // Get the timestamp from embedded chunk data
                var embeddedBuffer = new byte[40];
                // The embedded values sit at the very start of the pixel data, so only those first
                // 40 bytes are copied out.
                Marshal.Copy(image.pData, embeddedBuffer, 0, 40);

                // Get the timestamp from embedded chunk data, convert to timespan
                var timeStampTicks = EndianSwap.SwapUInt16(BitConverter.ToUInt16(embeddedBuffer, 6));

                // Bytes 6 and 7 are read as a 16-bit value and byte-swapped. Each unit becomes 100
                // ticks (10 microseconds), so a value of 500 gives 50,000 ticks, a 5 ms span added
                // to the start time.
                var timeSpanLength = TimeSpan.FromTicks(100*timeStampTicks);

                // Bytes 8 to 11 are read and byte-swapped the same way to give the frame counter.
                var frameCount = EndianSwap.SwapUInt32(BitConverter.ToUInt32(embeddedBuffer, 8));

                if (_lastFrameCounter.HasValue)
                {
                    // A step larger than one counts as drops: if the last counter was 10 and this
                    // one is 14, then 14 - 10 - 1 = 3 frames are reported dropped, while a counter
                    // of 11 reports none.
                    if ((frameCount -1) > _lastFrameCounter)
                    {
                        var dropped = (frameCount - _lastFrameCounter.Value) - 1;
                        _videoFrameCollector.FramesDropped(dropped);
                    }
                }
                _lastFrameCounter = frameCount;


                // Width and height come from the image's cols and rows and the pixel format from
                // the helper; the source's ImageSettingsTransforms travel with every sample.
                var ms = new MediaSample
                             {
                                 BufferPtr = image.pData,
                                 BufferSize = image.dataSize,
                                 BufferUsedSize = image.receivedDataSize,
                                 MediaTimeStart = timespan,
                                 MediaTimeEnd = timespan + timeSpanLength,
                                 MediaType = new MediaType(
                                 PointGreyPixelFormatHelper.GetPointGreyVideoPixelFormat(image),
                                 false, (int) image.cols, (int) image.rows, 1, 1),

                                 ProcessingTransforms = VideoSource.ImageSettingsTransforms
                             };

                // A frame whose pixel format the helper cannot map is handed to the collector as
                // dropped instead of received.
                if (ms.MediaType.PixelFormat == null)
                {
                    _logger.WarnFormat("PointGreyStreamer.RetrieveImage: retrieved image with no defined pixel format");                
                    _videoFrameCollector.FrameDropped(ms);
                }
                else
                {
                    _videoFrameCollector.FrameReceived(ms);
                }
            }
            finally
            {
                // The image is destroyed even when retrieval or the collector throws, so each pass
                // gives its driver image back.
                fc2Error = FlyCapture2_C.fc2DestroyImage(ref image);
                PointGreyError.ThrowExceptionForError(fc2Error);
            }
        }
        #endregion

        #region Public Utility

        /// <summary>
        /// Shows the FlyCapture2 GUI dialog for this camera and saves its settings to memory
        /// channel 1, the channel that Start restores.
        /// </summary>
        public void ShowConfigDialog()
        {
            if (_owner.InvokeRequired)
            {
                _owner.BeginInvoke(new Action(ShowConfigDialog), null);
                return;
            }

            lock (this)
            {
                Create();
                _logger.Info("PointGreyStreamer.ShowConfigDialog");

                // Without the GUI library the call reports a missing SDK and returns before
                // touching capture state.
                if (!PointGreyInitialize.CanUseGUIAPI)
                {
                    _owner.FireError(new VideoError(VideoErrorEnum.PointGreyMissingSDK));
                    return;
                }
                var pGuiContext = new IntPtr();

                // Capture is stopped while the dialog has the camera; wasStarted records whether
                // to restart afterwards.
                var wasStarted = IsStarted;
                Action run_show_gui = null;


                try
                {
                    if (wasStarted)
                        Stop();
                    Open();
                    if (run_show_gui == null)
                        run_show_gui = () =>
                                           {
                                               try
                                               {
                                                   var err = FlyCapture2GUI_C.fc2CreateGUIContext(ref pGuiContext);
                                                   PointGreyError.ThrowExceptionForError(err);

                                                   var fc2PGRGuid = new fc2PGRGuid();
                                                   err = FlyCapture2_C.fc2GetCameraFromSerialNumber(
                                                       _pContext, uint.Parse(VideoSource.Identifier), ref fc2PGRGuid);
                                                   PointGreyError.ThrowExceptionForError(err);

                                                   var okPressed = false;
                                                   var guids = new[] {fc2PGRGuid};
                                                   var ucGuidCount = (uint) guids.Length;
                                                   // The dialog is shown for this camera's guid, with a
                                                   // count of one.
                                                   FlyCapture2GUI_C.fc2ShowModal(pGuiContext, ref okPressed, ref fc2PGRGuid,
                                                                                 ref ucGuidCount);

                                                   _logger.Info(
                                                       "PointGreyStreamer.ShowConfigDialog: saving settings to memory channel 1");
                                                   // Writes the camera's current settings to channel 1,
                                                   // which the next Start loads with
                                                   // fc2RestoreFromMemoryChannel.
                                                   err = FlyCapture2_C.fc2SaveToMemoryChannel(_pContext, 1);
                                                   PointGreyError.ThrowExceptionForError(err);
                                               }
                                               finally
                                               {
                                                   // The GUI context is destroyed whether the dialog
                                                   // succeeded or failed.
                                                   var err = FlyCapture2GUI_C.fc2DestroyGUIContext(pGuiContext);
                                                   PointGreyError.ThrowExceptionForError(err);
                                               }
                                           };
                    var task = new Task(run_show_gui);
                    // RunSynchronously runs the dialog on the current thread, the owner's after
                    // the check above, and returns when it has finished.
                    task.RunSynchronously();
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat(
                        "PointGreyStreamer.ShowConfigDialog failed:\n" + ex);
                    _owner.FireError(new VideoError(ex));
                    return;
                }
                finally
                {
                    // Whatever the outcome, the camera is closed, and if it was capturing before,
                    // Start reconnects and restores the saved channel; the return in catch still
                    // runs this block.
                    Close();

                    if (wasStarted)
                        Start();
                }
            }
        }

        #endregion
    }
}
