/*
 * Wraps one camera-specific streamer behind the generic capture and video-view interfaces,
 * choosing the streamer from the VideoSource type when constructed. Frames arrive through the
 * shared VideoFrameCollectorRawPtr and are fanned out to every registered video window, while
 * open, start, stop and the lost/found events are passed straight through to the streamer. The
 * window map is the only state touched from more than one thread, so every access to it takes its
 * lock.
 */
using System;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Graph;
using TelnoRen.Video.DirectShow.Graph.CaptureX;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE;
using TelnoRen.Video.Ximea;
using MelraLin.Utils;
using IVideoErrorOwner = TelnoRen.Video.Common.IVideoErrorOwner;
using TelnoRen.Video.IDS;
using TelnoRen.Video.PointGrey;

namespace TelnoRen.Video.Capture {
    public class VideoCaptureStreamerWrapper : IVideoFrameCaptureSource, IVideoViewEndpoint, IDisposable {
        private readonly IPrecisionClock _clock;
        private readonly ISCLogger _logger;
        private readonly IVideoErrorOwner _owner;
        private readonly VideoFrameCollectorRawPtr _videoFrameCollectorRawPtr;
        private IVideoSourceStreamer _videoFrameCaptureSource;
        private IVideoSourceConfigurator _videoConfigurator;

        public VideoCaptureStreamerWrapper(IVideoErrorOwner owner, VideoFrameCollectorRawPtr videoFrameCollectorRawPtr, VideoSource videoSource, ISCLogger logger, IPrecisionClock clock)
        {
            VideoSource = videoSource;
            _owner = owner;
            _videoFrameCollectorRawPtr = videoFrameCollectorRawPtr;
            _logger = logger;
            _clock = clock;

            // Only these four source types have a streamer here; any other type throws before the
            // event subscriptions below are made.
            switch (VideoSource.Type) {
                case VideoSourceType.ProsilicaGigE:
                    _videoFrameCaptureSource = new ProsilicaGigEStreamer(_logger, _owner, (VideoSourceProsilicaGigE)VideoSource, _clock, _videoFrameCollectorRawPtr);
                    break;
                case VideoSourceType.PointGrey:
                    _videoFrameCaptureSource = new PointGreyStreamer(_logger, _owner, (VideoSourcePointGrey)VideoSource, _clock, _videoFrameCollectorRawPtr);
                    break;
                case VideoSourceType.IDSUEye:
                    _videoFrameCaptureSource = new UEyeVideoStreamer(_logger, _owner, (VideoSourceUEye)VideoSource, _clock, _videoFrameCollectorRawPtr);
                    break;
                case VideoSourceType.Ximea:
                    _videoFrameCaptureSource = new XimeaVideoStreamer(_logger, _owner, (VideoSourceXimea)VideoSource, _clock, _videoFrameCollectorRawPtr);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            // The collector is the same instance handed to the streamer, so frames the streamer
            // pushes into it reach HandleNewFrame and then the windows.
            _videoFrameCollectorRawPtr.NewFrame += HandleNewFrame;
            // The lambdas read the DeviceLost and DeviceFoundAgain fields when they run, so
            // handlers added after construction still receive the forwarded events.
            _videoFrameCaptureSource.DeviceLost += a => DeviceLost(a);
            _videoFrameCaptureSource.DeviceFoundAgain += a => DeviceFoundAgain(a);
        }

        /// <summary>
        /// Starting each event with an empty handler lets it be raised without a null check, even
        /// when no one has subscribed.
        /// </summary>
        public event Action<VideoSource> DeviceLost = a => { };
        private IVideoSourceConfigurator Configurator {
            get {
                // Built on first access and reused by later calls; the first call has no lock
                // around it.
                return _videoConfigurator ?? (_videoConfigurator = TelnoRen.Utilities.Threads.ThreadSafeWrapper.Wrapper.Create<IVideoSourceConfigurator>(this, _owner));
            }
        }

        public IVideoSourceConfigurator GetConfig() {
            return Configurator;
        }

        public VideoSourceStatistics GetVideoSourceStatistics() {
            return new VideoSourceStatistics {
                CurrentFrameRate = _videoFrameCaptureSource.CurrentFrameRate,
                MaxFrameRate = _videoFrameCaptureSource.MaxFrameRate,
                FramesDropped = _videoFrameCollectorRawPtr.NumFramesDropped,
                FramesReceived = _videoFrameCollectorRawPtr.NumFramesReceived
            };
        }

        /// <summary>
        /// The element is ignored and a new, default statistics object is returned each time.
        /// </summary>
        public VideoEndpointStatistics GetVideoEndpointStatistics(IVideoEndpoint element) {
            return new VideoEndpointStatistics();
        }

        public event Action<VideoSource> DeviceFoundAgain = a => { };
        /// <summary>
        /// The streamer is stopped and closed before it is disposed.
        /// </summary>
        public void Dispose()
        {
            Stop();
            Close();
            DisposeUtils.Dispose(ref _videoFrameCaptureSource);
        }

        public TimeSpan MediaSamplesTimeOffset { get { return _videoFrameCaptureSource.MediaSamplesTimeOffset; } }
        public TimeBaseEnum MediaSamplesTimeType { get { return _videoFrameCaptureSource.MediaSamplesTimeType; } }

        public void Open() { _videoFrameCaptureSource.Open(); }

        public void Close() { _videoFrameCaptureSource.Close(); }

        public bool IsOpen() { return _videoFrameCaptureSource.IsOpen; }
        public bool IsStarted { get { return _videoFrameCaptureSource.IsStarted;} }
        public void Start() { _videoFrameCaptureSource.Start(); }

        public void Stop() { _videoFrameCaptureSource.Stop(); }

        /// <summary>
        /// Pause has the same effect as Stop on the streamer; the streamer is not asked to hold its
        /// state in any other way.
        /// </summary>
        public void Pause() { _videoFrameCaptureSource.Stop(); }

        public VideoSource VideoSource { get; private set; }

        #region IVideoEndpoint Implementation

        /// <summary>
        /// Maps each endpoint to the renderer it supplied, so a later remove can find the entry by
        /// the endpoint alone.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<IVideoEndpointFramePtr, IVideoRendererFramePtr> _videoWindows = new System.Collections.Generic.Dictionary<IVideoEndpointFramePtr, IVideoRendererFramePtr>();
        /// <summary>
        /// Endpoints that are not IVideoEndpointFramePtr are ignored. The renderer is requested
        /// outside the lock, and adding the same endpoint again replaces its earlier renderer.
        /// </summary>
        public void AddVideoWindow(IVideoEndpoint videoEndpoint, ImageProcessingTransforms imageProcessingTransforms) {
            var ptr = videoEndpoint as IVideoEndpointFramePtr;
            if (ptr != null) {
                var renderer = ptr.GetVideoRendererFramePtr(imageProcessingTransforms);
                lock (_videoWindows) {
                    _videoWindows[ptr] = renderer;
                }
            }
        }

        public void RemoveVideoWindow(IVideoEndpoint videoEndpoint) {
            if (videoEndpoint is IVideoEndpointFramePtr) {
                lock (_videoWindows) {
                    // Removing an endpoint that was never added, or was already removed, leaves
                    // the map unchanged.
                    _videoWindows.Remove(videoEndpoint as IVideoEndpointFramePtr);
                }
            }
        }

        public void RemoveAllVideoWindows() {
            lock (_videoWindows) {
                _videoWindows.Clear();
            }
        }

        /// <summary>
        /// Runs on whatever thread the collector raises NewFrame on, so the windows are copied
        /// under the lock and frames are delivered from that copy.
        /// </summary>
        private void HandleNewFrame(MediaSample obj) {
            System.Collections.Generic.List<IVideoRendererFramePtr> windows;
            lock (_videoWindows) {
                windows = new System.Collections.Generic.List<IVideoRendererFramePtr>(_videoWindows.Values);
            }
            // Delivery uses the snapshot. A window removed during this loop can still get this
            // frame, and a window added during it first receives the next frame.
            foreach (var window in windows) {
                window.NewFrame(obj);
            }
        }
        #endregion
    }
}
