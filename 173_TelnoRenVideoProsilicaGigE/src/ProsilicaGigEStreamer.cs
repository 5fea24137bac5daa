/*
 * Streams camera frames into a frame collector's ring buffer. Start opens the camera, trying up to
 * three times, sizes the collector's buffers and queues ten empty ring-buffer buffers with the
 * camera. Each filled buffer comes back through the native frame callback. It is found by its
 * pinned address in _enqueuedMediaSamples and posted to HandleNewFrame on the owner's thread,
 * which tops the queue up again, stamps the sample, forwards or drops it and returns it to the
 * ring buffer. Open, Start, Stop, Close, Dispose and HandleNewFrame lock _syncRoot, and the
 * pending-buffer dictionary has its own lock because the callback thread touches it. Dispose
 * closes everything, detaches from the connectivity service and disposes the clock only if this
 * streamer created it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Error;
using TelnoRen.Video.Prosilica.GigE.Interop;
using IVideoErrorOwner = TelnoRen.Video.Common.IVideoErrorOwner;
using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class ProsilicaGigEStreamer : IVideoSourceStreamer
    {
        // ReSharper disable UnusedMember.Local
        // ReSharper disable NotAccessedField.Local
        #region member declaration

        private readonly ISCLogger _logger;
        /// <summary>
        /// Used to marshal work onto its thread with InvokeRequired and BeginInvoke, and to report
        /// failures through FireError.
        /// </summary>
        private readonly IVideoErrorOwner _owner;
        private readonly VideoSourceProsilicaGigE _videosource;
        private readonly IVideoFrameCollector _videoFrameCollector;
        /// <summary>
        /// Handed to the camera at construction. Destroy disposes it only when
        /// _createdClockOurselves is set, because a supplied clock belongs to the caller.
        /// </summary>
        private IPrecisionClock _systemClock;
        private readonly bool _createdClockOurselves;
        /// <summary>
        /// Set by Dispose. Frames already posted to HandleNewFrame then go straight back to the
        /// ring buffer without processing.
        /// </summary>
        private volatile bool _disposing;
        /// <summary>
        /// Kept in a field so that one delegate instance, reachable for the streamer's whole
        /// lifetime, is passed to every EnqueueFrame call for native code to call back.
        /// </summary>
        private readonly tFrameCallback _frameCallback;
        private bool _cameraLostWhenRunning;
        private bool _hasSetGigeCallbackThreadName;
        private bool _created;
        /// <summary>
        /// Set at the start of StopAquisition and cleared in StartAquisition. While it is set,
        /// HandleNewFrame neither stamps nor forwards samples.
        /// </summary>
        private volatile bool _stoppingAquisition;
        public event Action<VideoSource> DeviceLost = a => { };
        public event Action<VideoSource> DeviceFoundAgain = a => { };
        ProsilicaGigEVideoSourceConnectivityService _connectivityService;
        /// <summary>
        /// The key is the pinned buffer address, which DequeueBuffer matches against the frame
        /// pointer given to the callback. The value holds the pin handle, which must be freed, and
        /// the sample to return to the ring buffer.
        /// </summary>
        private readonly Dictionary<IntPtr, Tuple<GCHandle, MediaSample>> _enqueuedMediaSamples = new Dictionary<IntPtr, Tuple<GCHandle, MediaSample>>();
        private readonly object _syncRoot = new object();
        /// <summary>
        /// The number of buffers kept queued with the camera.
        /// </summary>
        private const int FramesToEnqueue = 10;
        /// <summary>
        /// Rises and falls together with the dictionary entries, inside the same lock, so QueueSize
        /// gives the number of buffers held by the camera.
        /// </summary>
        private readonly ThreadSafeCounter _queueCounter = new ThreadSafeCounter();
        public long QueueSize { get { return _queueCounter.Counter; } }


        #endregion // member declaration

        // ReSharper restore NotAccessedField.Local
        // ReSharper restore UnusedMember.Local

        #region constructor/destructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="logger">logger interface for any log output</param>
        /// <param name="owner"> owner of the streamer, needed for BeginInvok</param>
        /// <param name="videosource"></param>
        /// <param name="systemClock"> </param>
        /// <param name="videoFrameCollector"> </param>
        public ProsilicaGigEStreamer(
            ISCLogger logger,
            IVideoErrorOwner owner,
            VideoSourceProsilicaGigE videosource,
            IPrecisionClock systemClock,
            IVideoFrameCollector videoFrameCollector
            )
        {
            _logger = logger;
            _owner = owner;
            _videosource = videosource;
            _videoFrameCollector = videoFrameCollector;
            // EnqueueBuffer and HandleNewFrame take empty buffers from the collector's ring buffer
            // and give them back directly, which relies on this mode.
            _videoFrameCollector.Mode = VideoFrameCollectorModeEnum.DirectIntoRingBuffer;
            _frameCallback = FrameCallback;

            // System clock is the same for all streamers and must be synced
            if (systemClock == null)
            {
                // this streamer needs to take care of it's own clock as
                // it needs to keep it's own times consistent accross hardware issues
                _systemClock = new PrecisionClockSystemClock();
                _createdClockOurselves = true;
            }
            else
            {
                _systemClock = systemClock;
                _createdClockOurselves = false;
            }
            Camera = new ProsilicaGigECamera(_videosource, _systemClock, _logger);
            // Queued buffers and constant-size buffers were sized from the old Camera.FrameSize,
            // so acquisition is stopped. It is not restarted here; a later Start sizes everything
            // afresh.
            Camera.FrameSizeChanged += HandleCameraFrameSizeChanged;

            // Create is also called again by Open and Start, and the _created guard makes the
            // repeat calls no-ops.
            Create();
        }

        private void HandleCameraFrameSizeChanged()
        {
            lock (_syncRoot)
            {
                if( IsStarted )
                {
                    StopAquisition();
                }
            }
        }

        private void Create()
        {
            lock (_syncRoot)
            {
                if (_created)
                {
                    return;
                }

                // If SDK initialization fails, this throws, and when called from the constructor
                // the streamer is never built.
                if (!ProsilicaGigEInitialize.Initialize())
                {
                    throw new Exception("can not use ProsilicaGigEStreamer without ProsilicaGigE being initialized");
                }

                _connectivityService = new ProsilicaGigEVideoSourceConnectivityService();
                _connectivityService.CameraConnected += HandleCameraConnected;
                _connectivityService.CameraDisconnected += HandleCameraDisconnected;

                _created = true;
            }
        }

        private void Destroy()
        {
            lock (_syncRoot)
            {
                if (!_created)
                {
                    return;
                }

                // Close stops acquisition and closes the camera while the connectivity handlers
                // are still attached.
                Close();

                _connectivityService.CameraConnected -= HandleCameraConnected;
                _connectivityService.CameraDisconnected -= HandleCameraDisconnected;

                DisposeUtils.Dispose(ref _connectivityService);
                if (_createdClockOurselves)
                {
                    DisposeUtils.Dispose(ref _systemClock);
                }
            }
        }

        private void HandleCameraConnected(VideoSource videoSource)
        {
        }

        private void HandleCameraDisconnected(VideoSource videoSource)
        {
            // Disconnect events can arrive on another thread, so the handler re-posts itself and
            // does its work on the owner's thread.
            if (_owner.InvokeRequired)
            {
                _owner.BeginInvoke((Action<VideoSource>)HandleCameraDisconnected, new object[] { videoSource });
                return;
            }

            // Matches on the camera's unique id formatted with the invariant culture, and acts
            // only while streaming, so a disconnect of an idle or different camera is ignored.
            if ((videoSource.Identifier == Camera.Info.UniqueId.ToString(CultureInfo.InvariantCulture)) && IsStarted)
            {
                _cameraLostWhenRunning = true;
                // Close is posted through the owner rather than called inline, and DeviceLost is
                // then raised to listeners.
                _owner.BeginInvoke((Action)Close, null);
                DeviceLost(videoSource);
            }
        }

        #endregion // constructor/destructor

        #region IVideoSourceStreamer

        /// <summary>
        /// returns the maximum frame rate the underlying camera can provide, as tested in the lab
        /// </summary>
        public double MaxFrameRate
        {
            get { return Camera.GetCurrentSettingsMaxFps(); }
        }

        /// <summary>
        /// returns the current frame rate from the Prosilica for the current camera settings
        /// </summary>
        public double CurrentFrameRate
        {
            get
            {
                // Reports 0 when not streaming, and also when the camera query throws.
                if (!IsStarted) return 0;

                try
                {
                    return Camera.GetCurrentFrameRate();
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.get_FramesPerSecond failed: " + e);
                }
                return 0;
            }
        }


        public ProsilicaGigECamera Camera { get; private set; }

        public TimeSpan MediaSamplesTimeOffset
        {
            get { return TimeSpan.Zero; }
        }

        public TimeBaseEnum MediaSamplesTimeType
        {
            get { return TimeBaseEnum.SystemClock; }
        }

        /// <summary>
        /// Set only by StartAquisition, StopAquisition and the failure path in Start.
        /// </summary>
        public bool IsStarted { get; private set; }

        public bool IsOpen
        {
            get { return Camera.IsOpen; }
        }



        public void Dispose()
        {
            lock (_syncRoot)
            {
                // Set before Destroy, so frames already posted to the owner are discarded instead
                // of being forwarded during teardown.
                _disposing = true;
                Destroy();
            }
        }

        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.RequiresSync)]
        public void Open()
        {
            lock (_syncRoot)
            {
                try
                {
                    if (Camera.IsOpen)
                    {
                        return;
                    }

                    Create();

                    var attempt = 0;

                    // At most three tries, because attempt counts 0, 1 and 2 and then stops.
                    // Example: two failures followed by a success means two 500 ms sleeps and then
                    // the loop exits.
                    while (!Camera.IsOpen && attempt++ < 3)
                    {
                        try
                        {
                            Camera.Open();

                            _logger.InfoFormat("ProsilicaGigEStreamer.OpenCamera: Camera {0} is open", Camera);
                        }
                        catch (Exception e)
                        {
                            _logger.WarnFormat("ProsilicaGigEStreamer.OpenCamera: Failed to open camera {0}: {1}", Camera, e);
                            Thread.Sleep(500.ms());
                        }
                    }

                    if (!Camera.IsOpen)
                    {
                        // The outer catch below logs this, calls Stop and raises FireError, so
                        // Open reports failure to the owner instead of throwing to its caller.
                        throw new VideoExceptionProsilicaGigE(MelraLin.Video.Core.VideoErrorEnum.CouldNotConnectToVideoSource, null);
                    }
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.Open: Failed: " + e);

                    Stop();
                    _owner.FireError(new VideoError(e));
                }
            }
        }

        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Invoke)]
        public void Start()
        {
            lock (_syncRoot)
            {
                try
                {
                    Create();
                    // Open reports its own failures through FireError instead of throwing, so
                    // control goes on to StartAquisition either way.
                    Open();
                    try
                    {
                        // If acquisition fails partway, StopAquisition releases whatever was
                        // queued; IsStarted is set first so it does not return at once.
                        StartAquisition();
                    }
                    catch (Exception)
                    {
                        // The rethrown exception reaches the outer catch, where Stop is a no-op
                        // because StopAquisition has already cleared IsStarted, and FireError
                        // reports it.
                        IsStarted = true;
                        StopAquisition();
                        throw;
                    }
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.Start: Failed: " + e);

                    Stop();
                    _owner.FireError(new VideoError(e));
                }
            }
        }

        private void StartAquisition()
        {
            lock (_syncRoot)
            {
                if (IsStarted)
                {
                    return;
                }

                try
                {
                    // Cleared before buffers are queued, so the first frames are forwarded rather
                    // than skipped.
                    _stoppingAquisition = false;

                    var constantSizeBufferProvider = _videoFrameCollector as IVideoFrameCollectorConstantSize;
                    if( constantSizeBufferProvider != null )
                    {
                        // Collectors that support fixed-size buffers are set to the camera's
                        // current frame size before any buffer is taken.
                        constantSizeBufferProvider.SetConstantSizeBuffers(Camera.FrameSize);
                    }

                    _videoFrameCollector.Start();
                    // The collector and the capture are started, and buffers are queued, before
                    // acquisition begins, so the camera has buffers to write into from its first
                    // frame.
                    Camera.CaptureStart();

                    // Counts up from what is already queued. Example: QueueSize 0 queues ten
                    // buffers, while 3 left over queues seven.
                    for (var i = QueueSize; i < FramesToEnqueue; ++i)
                    {
                        EnqueueBuffer();
                    }

                    Camera.StartAquisition();

                    // Set only after every step has succeeded; any exception leaves IsStarted
                    // false and is rethrown to Start.
                    IsStarted = true;
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.CaptureStart: Failed: " + e);
                    throw;
                }
            }
        }

        private void StopAquisition()
        {
            lock (_syncRoot)
            {
                if (!IsStarted)
                {
                    return;
                }

                try
                {
                    // Set first, so handlers that run while the teardown is in progress skip
                    // forwarding.
                    _stoppingAquisition = true;

                    // Each teardown step has its own try, so one failing step does not prevent the
                    // later steps from releasing buffers and stopping the collector.
                    try
                    {
                        Camera.StopAquisition();
                    }
                    catch (Exception e)
                    {
                        Log.Video.Error(e, "ProsilicaGigEStreamer.StopAquisition(): ");
                    }

                    try
                    {
                        Camera.ClearQueue();
                    }
                    catch (Exception e)
                    {
                        Log.Video.Error(e, "ProsilicaGigEStreamer.StopAquisition(): ");
                    }

                    if (_queueCounter.Counter > 0)
                    {
                        try
                        {
                            // Each pending entry's pin is freed and its sample is given back to
                            // the ring buffer. A failure on one entry is logged and the loop moves
                            // to the next.
                            lock (_enqueuedMediaSamples)
                            {
                                foreach (var sample in _enqueuedMediaSamples)
                                {
                                    try
                                    {
                                        sample.Value.Item1.Free();
                                        _videoFrameCollector.DirectRingBufferEnqueueBuffer(sample.Value.Item2);
                                        _queueCounter.Decrease();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Video.Error(e, "ProsilicaGigEStreamer.StopAquisition(): ");
                                    }
                                }
                                // Cleared after the loop, because the collection cannot be changed
                                // while foreach is enumerating it. Callbacks arriving afterwards
                                // find nothing and are ignored in FrameCallback.
                                _enqueuedMediaSamples.Clear();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Video.Error(e, "ProsilicaGigEStreamer.StopAquisition(): ");
                        }
                    }
                    else
                    {
                        if (_enqueuedMediaSamples.Count > 0)
                        {
                            // This exception is caught by the outer handler below and only logged,
                            // so IsStarted stays true in that case.
                            throw new Exception("_queueCounter was greater than 0 but _enqueuedMediaSamples was not 0");
                        }
                    }

                    try
                    {
                        Camera.CaptureEnd();
                    }
                    catch (Exception e)
                    {
                        Log.Video.Error(e, "ProsilicaGigEStreamer.StopAquisition(): ");
                    }

                    try
                    {
                        _videoFrameCollector.Stop();
                    }
                    catch (Exception e)
                    {
                        Log.Video.Error(e, "ProsilicaGigEStreamer.StopAquisition(): ");
                    }

                    // Reached after the individual steps, whose failures are logged and do not
                    // stop the teardown.
                    IsStarted = false;
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.StopAquisition: Failed: " + e);
                }
            }
        }

        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.RequiresSync)]
        public void Stop()
        {
            lock (_syncRoot)
            {
                try
                {
                    StopAquisition();
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.Stop: Failed: " + e);

                    _owner.FireError(new VideoError(e));
                }
            }
        }

        /// <summary>
        /// closes the camera
        /// </summary>
        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.RequiresSync)]
        public void Close()
        {
            lock (_syncRoot)
            {
                try
                {
                    // An already closed camera returns at once, which also skips Stop.
                    if (!Camera.IsOpen)
                    {
                        return;
                    }

                    // Acquisition is torn down and its buffers released before the camera is
                    // closed.
                    Stop();
                    try
                    {
                        Camera.Close();
                    }
                    catch (Exception e)
                    {
                        _logger.ErrorFormat("ProsilicaGigEStreamer.Close: failed to close camera {0}: {1}", Camera,
                                            e);
                        // Rethrown to the outer catch, which logs it again and reports it through
                        // FireError.
                        throw;
                    }
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("ProsilicaGigEStreamer.Close: Failed: " + e);

                    _owner.FireError(new VideoError(e));
                }
            }
        }

        #endregion // ivideosourcestreamer

        #region acquisition

        private void EnqueueBuffer()
        {
            try
            {
                // The buffer is taken at the current Camera.FrameSize. EnqueueFrame returns a pin
                // handle whose address identifies the frame in the callback.
                var buffer = _videoFrameCollector.DirectRingBufferGetEmptyBuffer(Camera.FrameSize);
                var pinnedBuffer = Camera.EnqueueFrame(buffer, _frameCallback);

                lock (_enqueuedMediaSamples)
                {
                    // Dictionary.Add throws on a duplicate address. The entry and the counter
                    // change together under the dictionary lock, so DequeueBuffer always sees the
                    // two in step.
                    _enqueuedMediaSamples.Add(pinnedBuffer.AddrOfPinnedObject(),
                        new Tuple<GCHandle, MediaSample>(pinnedBuffer, buffer));
                    _queueCounter.Increase();
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("ProsilicaGigEStreamer.EnqueueBuffer: failed: " + e);
                // Rethrown so that StartAquisition or HandleNewFrame sees the failure.
                throw;
            }
        }

        // callback
        private void FrameCallback(IntPtr pFrame)
        {
            // Names the native callback thread on the first frame only.
            if (!_hasSetGigeCallbackThreadName)
            {
                Thread.CurrentThread.Name = "ProsilicaGigEStreamer Frame Callback";
                _hasSetGigeCallbackThreadName = true;
            }

            // Runs on the native callback thread; only the dictionary lock is taken here, and the
            // heavier work is posted to the owner.
            var dequeued = DequeueBuffer(pFrame);

            if (dequeued == null)
            {
                // Frame Callbacks can get called on shutdown after we updated the queue
                return;
            }

            _owner.BeginInvoke((Action<Tuple<MediaSample, tFrame>>)HandleNewFrame, new object[] { dequeued });
        }

        private void HandleNewFrame(Tuple<MediaSample, tFrame> tuple)
        {
            try
            {
                var mediaSample = tuple.Item1;
                var frameRef = tuple.Item2;
                lock (_syncRoot)
                {
                    // The early returns inside this lock come before the finally below, so those
                    // samples are given back to the ring buffer before returning.
                    if (_disposing)
                    {
                        // We are shutting down so any and all frames should be discarded
                        _videoFrameCollector.DirectRingBufferEnqueueBuffer(mediaSample);
                        return;
                    }
                    if (!IsStarted)
                    {
                        // not running
                        _videoFrameCollector.DirectRingBufferEnqueueBuffer(mediaSample);
                        return;
                    }

                    if (!Camera.IsOpen)
                    {
                        _videoFrameCollector.DirectRingBufferEnqueueBuffer(mediaSample);
                        return;
                    }

   

                    try
                    {
                        // Every case label falls through to default, so the queue is refilled
                        // whatever the frame status.
                        switch (frameRef.Status)
                        {
                            // success cases - enqueue the buffer to the video streamer which will later BeginInvoke back to us
                            // failure cases - re-enqueue directly to the camera and get a new frame as we ain't doing anything with this one really
                            case tErr.eErrSuccess:
                            case tErr.eErrDataLost:
                            case tErr.eErrDataMissing:
                            // no in frame callback for drop errors
                            // we just fill up the queue again and LOG the error, we may still get
                            // these but keep going. timeout, cancelled and other edge cases 
                            // handled below
                            default:

                                // The queue is refilled for frames of every status, so it is kept
                                // topped up to FramesToEnqueue.
                                for (var i = QueueSize; i < FramesToEnqueue; ++i)
                                {
                                    EnqueueBuffer();
                                }

                                break;
                        }
                    }
                    catch (Exception e)
                    {

                        _logger.ErrorFormat(
                            "ProsilicaGigEStreamer.HandleNewFrame: failed to enqueue buffer: " + e);
                        throw;
                    }

                    try
                    {
                        // if the frame callback takes the full time per frame then we need to drop frames and bale
                        if (!_stoppingAquisition)
                        {
                            // The media type is built from the frame's pixel format, width and
                            // height.
                            mediaSample.MediaType = new MediaType(
                                ProsilicaGigEPixelFormatHelper.GetVideoPixelFormat(frameRef),
                                false, (int)frameRef.Width, (int)frameRef.Height, 1, 1);

                            // The timestamp is taken from the camera for this frame, which matches
                            // MediaSamplesTimeType reporting the system clock.
                            mediaSample.MediaTimeStart = Camera.GetSystemTimeForFrame(frameRef);
                            mediaSample.ProcessingTransforms = _videosource.ImageSettingsTransforms;

                            // Success is forwarded. Data lost or missing counts as a dropped
                            // frame. Unplugged and cancelled are ignored. Any other status is
                            // dropped, logged and reported as an Unknown error.
                            switch (frameRef.Status)
                            {
                                case tErr.eErrUnplugged:
                                case tErr.eErrCancelled:
                                    //raised when we are shutting down, do nothing with the data
                                    break;
                                case tErr.eErrSuccess:
                                    _videoFrameCollector.FrameReceived(mediaSample);
                                    break;
                                case tErr.eErrDataLost:
                                case tErr.eErrDataMissing:
                                    // do nothing with this data is usless
                                    _videoFrameCollector.FrameDropped(mediaSample);
                                    break;
                                default:
                                    // do nothing with this data is usless
                                    _videoFrameCollector.FrameDropped(mediaSample);
                                    _logger.ErrorFormat("ProsilicaGigEStreamer.HandleNewFrame: frame.Status was not ok: {0}", frameRef.Status); // and LOG it
                                    _owner.FireError(new VideoError(VideoErrorEnum.Unknown));
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        // Send back to the camera we are done - if we do not the window slides and there is nothing left for the camera to write into
                        _videoFrameCollector.DirectRingBufferEnqueueBuffer(mediaSample);
                    }
                }
            }

            catch (Exception e)
            {
                _logger.ErrorFormat("ProsilicaGigEStreamer.HandleNewFrame failed:\n" + e);
                // Any failure while handling a frame, including a failed refill of the queue,
                // closes the camera through the owner.
                _owner.BeginInvoke((Action)Close, null);
            }
        }

        private Tuple<MediaSample, tFrame> DequeueBuffer(IntPtr pFrame)
        {
            // The native frame struct is copied out before the lookup, so its status, size and
            // timing are kept with the sample.
            var frame =
                (tFrame)Marshal.PtrToStructure(pFrame, typeof(tFrame));
            Tuple<GCHandle, MediaSample> dequeued = null;
            try
            {
                lock (_enqueuedMediaSamples)
                {
                    // A pointer that is not in the dictionary, for example a callback arriving
                    // after StopAquisition cleared it, gives null and the frame is ignored.
                    if (_enqueuedMediaSamples.TryGetValue(pFrame, out dequeued))
                    {
                        _enqueuedMediaSamples.Remove(pFrame);
                        _queueCounter.Decrease();
                        if (dequeued.Item1.AddrOfPinnedObject() != pFrame)
                        {
                            throw new Exception(
                                "Logic error, should never happen, frame callback frame ptr and queue frame ptr did not match");
                        }
                        // The pin is freed once the buffer has left the camera's queue, before the
                        // sample is passed on to the owner.
                        dequeued.Item1.Free();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch( Exception e )
            {
                Log.Video.ErrorFormat("ProsilicaGigEStreamer.DequeueBuffer failed:\n" + e);
            }

            return new Tuple<MediaSample, tFrame>(dequeued.Item2, frame);
        }
        #endregion
    }
}
