/*
 * Wraps one camera streamer for preview, setting up its base dispatcher with a name taken from the
 * source and an MTA apartment. At construction, Create picks a streamer and an optional
 * configurator by source type. Every streamer shares one frame collector, and each frame the
 * collector raises is handed to every registered video window renderer. Open, Start, Stop, Close
 * and the frame-rate reads go through ThreadInterface, a wrapper built over the streamer with this
 * object. Device-lost and found-again events and errors are re-raised to this object's
 * subscribers, and Destroy stops and closes the streamer before disposing it and the collector.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Graph.CaptureX;
using TelnoRen.Video.IDS;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey;
using TelnoRen.Video.Prosilica.GigE;
using TelnoRen.Video.Ximea;

namespace TelnoRen.Video.Preview
{
    public class VideoPreviewStreamerWrapper : CustomDispatcher, IVideoFrameCaptureSource, IVideoErrorOwner
    {
        private readonly ISCLogger _logger;
        private readonly ISynchronizeInvoke _owner;
        private readonly LoggingService _loggingService;

        private IVideoSourceStreamer _threadInterface;


        private VideoFrameCollectorRawPtr _frameCollector;

        /// <summary>
        /// Maps each endpoint to the renderer made for it; it is also the lock object shared by
        /// frame delivery and window add and remove.
        /// </summary>
        private readonly Dictionary<IVideoEndpoint, IVideoRendererFramePtr> _videoWindows = new Dictionary<IVideoEndpoint, IVideoRendererFramePtr>();

        private IVideoSourceConfigurator _videoConfigurator;

        public event Action<VideoSource> DeviceFoundAgain;
        public event Action<VideoSource> DeviceLost;
        
        /// <summary>
        /// The fields that Create reads are all assigned before Create is handed to the base
        /// class's Invoke rather than being called directly.
        /// </summary>
        public VideoPreviewStreamerWrapper(ISynchronizeInvoke owner, LoggingService loggingService, VideoSource videoSource)
            : base(string.Format("VideoCaptureWorker({0})", videoSource.Name), ApartmentState.MTA)
        {
            _owner = owner;
            _loggingService = loggingService;
            _logger = Log.Video;
            VideoSource = videoSource;
            Invoke(new Action(Create), new object[0]);
        }

        protected override void Create()
        {
            // Built before the switch because every streamer constructor takes the collector as
            // its last argument.
            FrameCollector = new VideoFrameCollectorRawPtr(this, _loggingService, 0);

            switch (VideoSource.Type)
            {
                case VideoSourceType.ProsilicaGigE:
                    Streamer = new ProsilicaGigEStreamer(_logger, this, (VideoSourceProsilicaGigE)VideoSource, null, FrameCollector);
                    Configurator = Wrapper.Create<IProsilicaGigEConfigurator>(((ProsilicaGigEStreamer)Streamer).Camera, this);
                    break;
                // PointGrey sets no Configurator, so GetConfig returns null for this source type.
                case VideoSourceType.PointGrey:
                    Streamer = new PointGreyStreamer(_logger, this, (VideoSourcePointGrey)VideoSource, null, FrameCollector);
                    break;
                case VideoSourceType.UEye:
                    Streamer = new UEyeVideoStreamer(_logger, this, (VideoSourceUEye)VideoSource, null, FrameCollector);
                    Configurator = Wrapper.Create<IUEyeConfigurator>(((UEyeVideoStreamer)Streamer).Camera, this);
                    break;
                case VideoSourceType.Ximea:
                    Streamer = new XimeaVideoStreamer(_logger, this, (VideoSourceXimea)VideoSource, null, FrameCollector);
                    Configurator = Wrapper.Create<IXimeaConfigurator>((XimeaVideoStreamer)Streamer, this);
                    break;
                // Any other source type throws here, before any event is hooked up.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            FrameCollector.NewFrame += HandleNewFrame;
            // These lambdas re-raise the streamer's events from this object and check for
            // subscribers on each call, so handlers added later are still reached.
            Streamer.DeviceFoundAgain += (a) =>
                {
                    if (DeviceFoundAgain != null)
                        DeviceFoundAgain(a);
                };
            Streamer.DeviceLost += (b) => 
                {
                    if (DeviceLost != null)
                        DeviceLost(b);
                };
        }

        private IVideoSourceConfigurator Configurator { get; set; }

        public IVideoSourceConfigurator GetConfig()
        {
            return Configurator;
        }

        public VideoSourceStatistics GetVideoSourceStatistics()
        {
            // Frame rates are read through ThreadInterface, while the dropped and received counts
            // come straight from the collector.
            return new VideoSourceStatistics
            {
                CurrentFrameRate = ThreadInterface.CurrentFrameRate,
                MaxFrameRate = ThreadInterface.MaxFrameRate,
                FramesDropped = FrameCollector.NumFramesDropped,
                FramesReceived = FrameCollector.NumFramesReceived,
            };
        }

        public VideoEndpointStatistics GetVideoEndpointStatistics(IVideoEndpoint element)
        {
            return default(VideoEndpointStatistics);
        }

        /// <summary>
        /// Stop and Close go through ThreadInterface, so they must run while Streamer is still set;
        /// only after that is the streamer disposed and cleared, and the collector disposed last.
        /// </summary>
        protected override void Destroy()
        {
            Stop();
            Close();
            Streamer.Dispose();
            Streamer = null;
            Configurator = null;

            DisposeUtils.Dispose(ref _frameCollector);
        }

        private void HandleNewFrame(MediaSample obj)
        {
            // Uses the same lock as AddVideoWindow and RemoveVideoWindow, so the dictionary cannot
            // change while it is being enumerated.
            lock (_videoWindows)
            {
                foreach(var w in _videoWindows)
                     w.Value.NewFrame(obj);
            }
        }

        public IVideoSourceStreamer Streamer { get; private set; }

        public IVideoSourceStreamer ThreadInterface
        {
            // Built on first use from the current Streamer and then cached, so it needs Create to
            // have set Streamer first.
            get { return _threadInterface ?? (_threadInterface = Wrapper.Create<IVideoSourceStreamer>(Streamer, this)); }
        }
        
        
        public event Action<object, IVideoError> Error;
        
        public void FireError(IVideoError videoError)
        {
            if (Error != null)
                Error(this, videoError);
        }
        
        
        public bool IsOpen()
        {
            return ThreadInterface.IsOpen;
        }

        public VideoSource VideoSource { get; private set; }

        public bool IsStarted
        {
            get { return ThreadInterface.IsStarted; }
        }

        /// <summary>
        /// Only endpoints that provide a frame-pointer renderer are accepted; adding the same
        /// endpoint again replaces its renderer.
        /// </summary>
        public void AddVideoWindow(IVideoEndpoint videoEndpoint, ImageProcessingTransforms imageProcessingTransforms)
        {
            var dvp = videoEndpoint as IVideoEndpointFramePtr;
            if (dvp == null)
                throw new ArgumentException("videoEndpoint is not IVideoEndpointFramePtr");

            var renderer = dvp.GetVideoRendererFramePtr(imageProcessingTransforms);
            lock (_videoWindows)
            {
                _videoWindows[videoEndpoint] = renderer;
            }
        }

        public void RemoveVideoWindow(IVideoEndpoint videoEndpoint)
        {
            var dvp = videoEndpoint as IVideoEndpointFramePtr;
            if (dvp == null)
                throw new ArgumentException("videoEndpoint is not IVideoEndpointFramePtr");

            lock (_videoWindows)
            {
                // dvp is the same reference as videoEndpoint, so it matches the key stored by
                // AddVideoWindow; an endpoint not present is simply ignored.
                _videoWindows.Remove(dvp);
            }
        }

        public void RemoveAllVideoWindows()
        {
            throw new NotSupportedException();
        }


        public void Stop()
        {
            ThreadInterface.Stop();
        }

        public TimeSpan MediaSamplesTimeOffset
        {
            // Read directly from Streamer, not through ThreadInterface.
            get { return Streamer.MediaSamplesTimeOffset; }
        }

        public TimeBaseEnum MediaSamplesTimeType
        {
            get { return Streamer.MediaSamplesTimeType; }
        }

        public VideoFrameCollectorRawPtr FrameCollector
        {
            get { return _frameCollector;}
            set { _frameCollector = value;}
        }

        public void Open()
        {
            ThreadInterface.Open();
        }

        public void Start()
        {
            ThreadInterface.Start();
        }

        public void Pause()
        {
            // Pause makes the same call as Stop, and no separate paused state is kept here.
            ThreadInterface.Stop();
        }

        public void Close()
        {
            ThreadInterface.Close();
        }
    }
}
