/*
 * Hosts video preview sources on a dispatcher thread and exposes them through IVideoSourcePreview.
 * The outer class is a CustomDispatcher built for an MTA apartment; its Create builds the nested
 * service, and its Destroy disposes it. The nested service maps each VideoSource to a frame
 * capture source created in AddVideoSource according to the source type. Most operations look up
 * that entry and call it while holding a lock on the map, and turn exceptions into a logged
 * warning plus an Error event queued with BeginInvoke. A half-second recurring timer raises
 * UpdateTimer for each started source, and device lost or found events from the sources are passed
 * on to the outer events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Graph.FrameSource;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Preview;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Video
{
    /// <summary>
    /// Callers reach the preview operations through Wrapped or Direct. The events declared here are
    /// raised by the nested service, which holds a reference back to this owner.
    /// </summary>
    public class VideoPreviewService : CustomDispatcher, IDisposable
    {

        #region Fields

        /// <summary>
        /// Set in Create and handed to each streamer wrapper built by AddVideoSource.
        /// </summary>
        private LoggingService _logger;
        /// <summary>
        /// Created in Create and disposed in Destroy, so it is null until Create has run.
        /// </summary>
        private VideoPreviewServiceInternal _videoPreviewService;
        /// <summary>
        /// Filled on the first read of Wrapped and returned on every later read.
        /// </summary>
        private IVideoSourcePreview _videoPreviewServiceWrapped;

        #endregion


        #region Events

        /// <summary>
        /// Event that is raised when a device is lost
        /// </summary>
        public event Action<VideoSource> DeviceLost = a => { };
        /// <summary>
        /// Event that is raised when a device is found again
        /// </summary>
        public event Action<VideoSource> DeviceFoundAgain = a => { };
        /// <summary>
        /// Event that will be raised when an error occurs on a source device.
        /// </summary>
        public event Action<VideoSource, IVideoError> Error = (a, b) => { };

        /// <summary>
        /// Event that will be raised when an video source play is successfull.
        /// </summary>
        public event Action<VideoSource> PlaySuccessfull = a => { };
            
            /// <summary>
            /// Event that will be raised when an timer ticks to trigger new frame.
            /// </summary>
        public event Action<VideoSource> UpdateTimer = a => { };

        #endregion


        #region initialization

        /// <summary>
        /// The null first argument and the MTA apartment go to CustomDispatcher unchanged.
        /// </summary>
        public VideoPreviewService()
        : base(null, ApartmentState.MTA)
        {
            // Create is handed to the dispatcher's Invoke rather than called on the constructing
            // thread.
            Invoke(new Action(Create));
        }
 

        #endregion


        #region destructor chain

        /// <summary>
        /// The finalizer forwards to the base class's Dispose(bool) overload, passing true.
        /// </summary>
        ~VideoPreviewService()
        {
            Dispose(true);
        }

        /// <summary>
        /// The order matters: the nested constructor registers its timer on this owner, and the
        /// nested Create builds the clock that AddVideoSource later passes to DirectShow sources.
        /// </summary>
        protected override void Create()
        {
            _logger = TelnoRen.Services.Logging.LoggingService.Default;

            _videoPreviewService = new VideoPreviewServiceInternal(this);
            _videoPreviewService.Create();
        }

        /// <summary>
        /// Disposing the nested service removes its timer, disposes every listed source and
        /// disposes the clock.
        /// </summary>
        protected override void Destroy()
        {
            _videoPreviewService.Dispose();
        }

        #endregion


        /// <summary>
        /// The wrapper is built from the nested service and this dispatcher. Because it is cached,
        /// reads after the first return the same object.
        /// </summary>
        public IVideoSourcePreview Wrapped
        {
            get { return _videoPreviewServiceWrapped ?? (_videoPreviewServiceWrapped = ThreadSafeWrapper.Wrapper.Create<IVideoSourcePreview>( _videoPreviewService, this )); }
        }

        /// <summary>
        /// Returns the nested service itself, so its calls run on the caller's thread and are
        /// guarded only by the nested lock.
        /// </summary>
        public IVideoSourcePreview Direct
        {
            get { return _videoPreviewService; }
        }

        /// <summary>
        /// Each failure path in the nested service reports through here. The videoSource argument
        /// may be null.
        /// </summary>
        private void FireError(VideoError parseException, VideoSource videoSource = null)
        {
            // The process's private memory size, in bytes, is logged with every reported error.
            TelnoRen.Services.Logging.Log.Video.Info("VideoPreviewService.FireError, memory use: " + Process.GetCurrentProcess().PrivateMemorySize64);

            // Every event starts with an empty handler, so it always has a target and raising it
            // never throws for lack of subscribers.
            if (Error != null)
            {
                // BeginInvoke queues the Error call instead of running it inline. The argument
                // order matches Action<VideoSource, IVideoError>: the source first, then the
                // error.
                BeginInvoke(Error, new object[] { videoSource, parseException });
            }
        }

        #region internal preview service


        /// <summary>
        /// The internal preview service. Could be added as a ctor param but not
        /// sure how that would serialize.
        /// </summary>
        public class VideoPreviewServiceInternal : IVideoSourcePreview, IVideoConfigurationService, IDisposable
        {
            /// <summary>
            /// Gives access to the outer timer registration, the events and FireError.
            /// </summary>
            private readonly VideoPreviewService _owner;
            /// <summary>
            /// Stays null until Create runs, and is shared by every DirectShow frame source.
            /// </summary>
            private PrecisionClockSystemClock _clock;
            private readonly LoggingService _loggingService;

            /// <summary>
            /// Holds the identity of the recurring timer so that Dispose can remove it.
            /// </summary>
            private int _handleTimerTickCookie;
            /// <summary>
            /// Records, for each source, the endpoint last passed to SetVideoWindow.
            /// </summary>
            private readonly Dictionary<VideoSource, IVideoEndpoint> _elementList = new Dictionary<VideoSource, IVideoEndpoint>();

            /// <summary>
            /// The central map from each source to its running capture object. It is also the lock
            /// object for every locked operation.
            /// </summary>
            private readonly Dictionary<VideoSource, IVideoFrameCaptureSource> _previewList = new Dictionary<VideoSource, IVideoFrameCaptureSource>();

            /// <summary>
            /// 500 milliseconds, made with the ms() extension. This is the tick period for
            /// UpdateTimer.
            /// </summary>
            private readonly TimeSpan _updateInterval = 500.ms();

            /// <summary>
            ///   ctor
            /// </summary>
            public VideoPreviewServiceInternal(VideoPreviewService owner)
            {
                _owner = owner;

                _loggingService = LoggingService.Default;

                // The cookie is passed by reference so the owner can store the timer's identity in
                // it.
                _owner.AddRecurringTimer(ref _handleTimerTickCookie, _updateInterval, HandleTimerTick);
            }

            /// <summary>
            ///   When the timer elapses independent of other threads or activity then we need to respond to the half second intervals.
            /// This will hand the 'tick' to each of the filters currently running.
            /// </summary>
            private void HandleTimerTick()
            {
                // The lock keeps the map from changing during iteration. UpdateTimer runs
                // synchronously, once per started source, on whatever thread fires the tick.
                lock (_previewList)
                {
                    foreach (var videoSource in _previewList)
                    {
                        if (videoSource.Value.IsStarted)
                        {
                            _owner.UpdateTimer(videoSource.Key);
                        }
                    }
                }
            }

            /// <summary>
            /// Removes the timer and disposes all preview sources and the clock
            /// </summary>
            public void Dispose()
            {
                // The timer is unregistered before the sources it reads are disposed.
                _owner.RemoveRecurringTimer(ref _handleTimerTickCookie);

                lock (_previewList)
                {
                    // The sources are disposed but stay in the map, which is not cleared here.
                    foreach (var videoSource in _previewList.Values)
                    {
                        videoSource.Dispose();
                    }
                }


                // The clock is disposed last, after the sources that were given it.
                _clock.Dispose();
            }

            /// <summary>
            /// Start all Preview filters
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void StartAll()
            {
                // Every source is opened and then started. If one fails, the failure is logged and
                // reported, and the loop goes on with the rest. Unlike Start, this method never
                // raises PlaySuccessfull.
                lock (_previewList)
                {
                    foreach (var videoSource in _previewList.Values)
                    {
                        try
                        {
                            videoSource.Open();
                            videoSource.Start();
                        }
                        catch (Exception e)
                        {
                            TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to play " + videoSource);
                            _owner.FireError(new VideoError(e), videoSource.VideoSource);
                        }
                    }
                }
            }

            /// <summary>
            /// Start all Preview filters
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void Start(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // A source that was never added is ignored without error.
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return;
                    }

                    var source = _previewList[videoSource];

                    try
                    {
                        // Open has to come before Start.
                        source.Open();
                        source.Start();

                        // Raised synchronously, still inside the lock, and only when both Open and
                        // Start succeed.
                        _owner.PlaySuccessfull(videoSource);
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to play " + source);
                        // A failure is reported through the owner's queued Error event rather than
                        // thrown to the caller.
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }
                }
            }

            /// <summary>
            /// Stop all Preview filters
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void Stop(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // Unknown sources are ignored, so stopping a source that was already removed
                    // does nothing.
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return;
                    }

                    var source = _previewList[videoSource];
                    try
                    {
                        source.Stop();
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to stop " + source);
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }
                }
            }

            /// <summary>
            /// Checks the interface if open or closed
            /// </summary>
            /// <returns>True if open</returns>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Query)]
            public bool IsOpen(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // An unknown source counts as not open.
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return false;
                    }

                    var source = _previewList[videoSource];
                    try
                    {
                        // If IsOpen throws, the error is reported and the method falls through to
                        // return false.
                        return source.IsOpen();
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService.IsOpen failed:" + source);
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }

                    return false;
                }
            }

            /// <summary>
            /// Checks the interface if started or stop
            /// </summary>
            /// <returns>True if running</returns>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Query)]
            public bool IsStarted(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // The same lookup is used as in IsOpen. An unknown source or a failing query
                    // both give false.
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return false;
                    }

                    var source = _previewList[videoSource];
                    try
                    {
                        return source.IsStarted;
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService.IsStarted failed" + source);
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }

                    return false;
                }
            }

            /// <summary>
            /// Open the video source played only one video source.
            /// </summary>
            /// <param name="videoSource">Ssource for videi</param>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Query)]
            public void Open(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // Only opens the source. Starting it is a separate step, done by Start.
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return;
                    }

                    var source = _previewList[videoSource];
                    try
                    {
                        source.Open();
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to Open " + source);
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }
                }
            }

            /// <summary>
            /// Close the video source played only one video source.
            /// </summary>
            /// <param name="videoSource">Ssource for videi</param>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Query)]
            public void Close(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // Only closes the source. The entry stays in the map, so it can be opened
                    // again later.
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return;
                    }

                    var source = _previewList[videoSource];
                    try
                    {
                        source.Close();
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to stop " + source);
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }
                }
            }

            /// <summary>
            /// Returns null both when the source is unknown and when GetConfig throws. In the
            /// second case an Error event is also queued.
            /// </summary>
            public IVideoSourceConfigurator GetConfig(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    if (!_previewList.ContainsKey(videoSource))
                    {
                        return null;
                    }

                    var source = _previewList[videoSource];
                    try
                    {
                        return source.GetConfig();
                    }
                    catch (Exception e)
                    {
                        TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService.GetConfig failed: " + e);
                        _owner.FireError(new VideoError(e), source.VideoSource);
                    }

                    return null;
                }
            }

            /// <summary>
            /// This lookup takes no lock. An unknown source returns default(VideoSourceStatistics).
            /// </summary>
            public VideoSourceStatistics GetVideoSourceStatistics(VideoSource videoSource)
            {
                IVideoFrameCaptureSource previewElement;
                if (!_previewList.TryGetValue(videoSource, out previewElement))
                {
                    return default(VideoSourceStatistics);
                }

                return previewElement.GetVideoSourceStatistics();
            }

            /// <summary>
            /// Same pattern as GetVideoSourceStatistics. The endpoint is passed through to that
            /// source's own statistics.
            /// </summary>
            public VideoEndpointStatistics GetVideoEndpointStatistics(VideoSource videoSource, IVideoEndpoint element)
            {
                IVideoFrameCaptureSource previewElement;
                if (!_previewList.TryGetValue(videoSource, out previewElement))
                {
                    return default(VideoEndpointStatistics);
                }

                return previewElement.GetVideoEndpointStatistics(element);
            }

            /// <summary>
            /// Replaces the current video window with the new one
            /// </summary>
            /// <param name="videoSource">Source whose window is replaced</param>
            /// <param name="element">New video window</param>
            [ThreadSafeWrapper.Synchronization]
            public void SetVideoWindow(VideoSource videoSource, IVideoEndpoint element)
            {
                // GetPreview does not lock, so this lookup and the write below run without holding
                // the map lock.
                var previewElement = GetPreview(videoSource);
                // Tie it to a new endpoint
                if (previewElement != null)
                {
                    // The new endpoint gets the source's own ImageSettingsTransforms.
                    previewElement.AddVideoWindow(element, previewElement.VideoSource.ImageSettingsTransforms);
                }

                
                // The endpoint is recorded even when no preview exists for the source, and it
                // replaces any earlier one.
                _elementList[videoSource] = element;
            }

            /// <summary>
            /// Stop/release all the video devices
            /// </summary>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Query)]
            public void CloseAll()
            {
                // Each source is closed and any exception is only logged at debug level. The map
                // is then cleared without disposing the sources, unlike RemoveAll.
                lock (_previewList)
                {
                    foreach (var s in _previewList)
                    {
                        try
                        {
                            s.Value.Close();
                        }
                        catch
                        {
                            TelnoRen.Services.Logging.Log.Video.DebugFormat("Failed to dispose {0}", s.Value);
                        }
                    }

                    // After this, later per-source calls treat every former source as unknown.
                    _previewList.Clear();
                }
            }

            /// <summary>
            /// Remove/destroy all the video devices
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void RemoveAll()
            {
                // Like CloseAll, but each source is disposed rather than closed. Dispose failures
                // are logged at debug level and the map is still cleared.
                lock (_previewList)
                {
                    foreach (var s in _previewList)
                    {
                        try
                        {
                            s.Value.Dispose();
                        }
                        catch
                        {
                            TelnoRen.Services.Logging.Log.Video.DebugFormat("Failed to dispose {0}", s.Value);
                        }
                    }

                    _previewList.Clear();
                }
            }

            /// <summary>
            /// Stop and remove a single video device
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void RemoveVideoSource(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // Stop takes the same lock again, which C# monitors allow on the same thread.
                    // Its failures are reported as Error events and do not prevent removal.
                    Stop(videoSource);
                    IVideoFrameCaptureSource element;
                    _previewList.TryGetValue(videoSource, out element);
                    if (element != null)
                    {
                        // The preview is stopped, unlisted and disposed here.
                        _previewList.Remove(videoSource);
                        try
                        {
                            element.Dispose();
                        }
                        catch
                        {
                            TelnoRen.Services.Logging.Log.Video.DebugFormat("Failed to dispose {0}", element);
                        }
                    }
                }
            }

            /// <summary>
            /// Create a preview from a sourceDevice and if valid add it to the queue
            /// </summary>
            /// <param name="videoSource"></param>
            [ThreadSafeWrapper.Synchronization]
            public void AddVideoSource(VideoSource videoSource)
            {
                lock (_previewList)
                {
                    // Entries are keyed by VideoSource, so adding an equal source a second time
                    // does nothing.
                    if (_previewList.ContainsKey(videoSource))
                    {
                        return;
                    }

                    IVideoFrameCaptureSource newRunningDevice = null;
                    switch (videoSource.Type)
                    {
                        case VideoSourceType.DirectShow_Filter:
                        case VideoSourceType.DirectShow_VFW:
                        case VideoSourceType.DirectX_Device:
                            // The owner is passed for two parameters and the shared clock is
                            // handed over. The cast requires the source to be a
                            // VideoSourceDirectShow, otherwise it throws before anything is added.
                            var dsFrameSource = new DSGraphFrameSource(_owner, _owner, (VideoSourceDirectShow) videoSource, _clock);
                            // Device events from this frame source reach the outer events through
                            // the handlers below. No Error handler is attached for this type.
                            dsFrameSource.DeviceFoundAgain += HandleDeviceFoundAgain;
                            dsFrameSource.DeviceLost += HandleDeviceLost;

                            newRunningDevice = dsFrameSource;
                            break;
                        case VideoSourceType.DirectShow_Network:
                        case VideoSourceType.DirectShow_File:
                        case VideoSourceType.GigE:
                        case VideoSourceType.xiQ:
                        {
                            // Network, file, GigE and xiQ sources are wrapped with the owner's
                            // logger. Their Error events are also hooked, through OnError.
                            var dsPreview = new VideoPreviewStreamerWrapper(_owner, _owner._logger, videoSource);
                            dsPreview.Error += OnError;
                            dsPreview.DeviceFoundAgain += HandleDeviceFoundAgain;
                            dsPreview.DeviceLost += HandleDeviceLost;

                            newRunningDevice = dsPreview;
                            break;
                        }
                        default:
                            // Unsupported types throw, and the map stays unchanged.
                            throw new ArgumentException("Does not support this video source type");
                    }

                    // Reached only after a capture object was built for one of the listed types.
                    _previewList.Add(videoSource, newRunningDevice);
                }
            }

            /// <summary>
            /// Translates a source's error into the owner's Error event, identified by that
            /// source's VideoSource.
            /// </summary>
            private void OnError(object arg1, IVideoError arg2)
            {
                // A sender that is not an IVideoFrameCaptureSource is ignored.
                var source = arg1 as IVideoFrameCaptureSource;
                if (source != null)
                {
                    // Unlike FireError, this raises Error synchronously on the reporting thread
                    // and writes no log line.
                    _owner.Error(source.VideoSource, arg2);
                }
            }

            /// <summary>
            /// Stop all Preview filters
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void StopAll()
            {
                // Stops every source. A failure is reported for that source and the loop
                // continues.
                lock (_previewList)
                {
                    foreach (var videoSource in _previewList.Values)
                    {
                        try
                        {
                            videoSource.Stop();
                        }
                        catch (Exception e)
                        {
                            TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to play " + videoSource);
                            _owner.FireError(new VideoError(e), videoSource.VideoSource);
                        }
                    }
                }
            }

            /// <summary>
            /// Stop all Preview filters
            /// </summary>
            [ThreadSafeWrapper.Synchronization]
            public void Stop()
            {
                // Has the same effect as StopAll, but the warning it logs does not name the
                // source.
                lock (_previewList)
                {
                    foreach (var source in _previewList.Values)
                    {
                        try
                        {
                            source.Stop();
                        }
                        catch (Exception e)
                        {
                            TelnoRen.Services.Logging.Log.Video.WarnFormat("VideoPreviewService: Failed to stop");
                            _owner.FireError(new VideoError(e), source.VideoSource);
                        }
                    }
                }
            }

            /// <summary>
            /// Host can fire this if a located device has been lost.
            /// </summary>
            /// <param name="sourceDevice">KS source</param>
            private void HandleDeviceLost(VideoSource sourceDevice)
            {
                // Relayed synchronously on whichever thread the capture source raises it.
                if (_owner.DeviceLost != null)
                {
                    _owner.DeviceLost(sourceDevice);
                }
            }

            /// <summary>
            /// Host can fire this if the located device that was lost has been located again.
            /// </summary>
            private void HandleDeviceFoundAgain(VideoSource sourceDevice)
            {
                // Relayed the same way as HandleDeviceLost.
                if (_owner.DeviceFoundAgain != null)
                {
                    _owner.DeviceFoundAgain(sourceDevice);
                }
            }

            /// <summary>
            /// Handles the incoming VMR events
            /// </summary>
            /// <param name="source">Source filter of event</param>
            /// <param name="type">Type</param>
            /// <param name="value">A long value dependent on the event</param>
            private void HandleVideoEvent(object source, PlaybackUpdateType type, object value)
            {
            }

            /// <summary>
            /// Takes no lock itself, so callers that need consistency must hold the map lock.
            /// </summary>
            private IVideoFrameCaptureSource GetPreview(VideoSource videoSource)
            {
                if (_previewList.ContainsKey(videoSource))
                {
                    return _previewList[videoSource];
                }
                return null;
            }

            /// <summary>
            ///   Creates the clock used by the frame sources
            /// </summary>
            public void Create()
            {
                // Must run before any DirectShow source is added, since AddVideoSource passes the
                // clock to each DSGraphFrameSource.
                _clock = new PrecisionClockSystemClock();
            }
        }

        #endregion

    }
}
