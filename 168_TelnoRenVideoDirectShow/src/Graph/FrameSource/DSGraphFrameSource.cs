/*
 * Builds a DirectShow graph that feeds one capture source through an infinite tee. From there it
 * can go to at most one video renderer and, optionally, to a sample-grabber renderer that hands
 * frames to a frame collector. Filters are created in CustomGraphCreation, connected in
 * CustomGraphRendering, disconnected in CustomGraphDerendering and released in
 * CustomGraphDestruction, and each of these calls the base step first. Rendering also chooses the
 * filter that GetVideoSource exposes for buffering: the resize converter, the tee, or the
 * processing filter, depending on the source format and on whether a collector exists. Open,
 * Start, Stop, Pause and Close map directly onto base graph operations.
 */
using System;
using System.ComponentModel;
using System.Text;

using DirectShowLib;

using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Graph.CaptureX;
using TelnoRen.Video.DirectShow.GraphComponents;
using TelnoRen.Video.DirectShow.GraphComponents.Encoder;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.DirectShow.VideoRenderers;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Threads.CustomDispatcher;

namespace TelnoRen.Video.DirectShow.Graph.FrameSource
{
    /// <summary>
    /// DirectShow based video source
    /// </summary>
    public class DSGraphFrameSource : DSGraphSourceFilter, IVideoFrameCaptureSource
    {
        private readonly ISCLogger _logger;
        private readonly VideoSourceDirectShow _videoSourceDirectShow;
        private readonly IVideoEndpointDS _frameCollector;
        private readonly DSFilterVideoConverter _videoConverter = new DSFilterVideoConverter();
        private readonly IVideoRendererDS _frameCollectorRenderer;

        /// <summary>
        /// Assigned only during rendering, so it stays null until the first render and is not reset
        /// by derendering here.
        /// </summary>
        private IBaseFilter _bufferingVideoSource;
        private IBaseFilter _cTeeFilter;
        /// <summary>
        /// Used only when a collector exists and the source is uncompressed; it re-encodes the tee
        /// output before the collector's renderer sees it.
        /// </summary>
        private IBaseFilter _cVideoCompressor;
        private IBaseFilter _cVideoDecompressor;
        private IDirectshowConfigurator _videoConfigurator;

        /// <summary>
        /// A clock that does not implement IDirectshowClock, including null, is ignored with a
        /// warning. If no Clock is set after that, a system precision clock is created, so Clock is
        /// non-null once construction ends.
        /// </summary>
        public DSGraphFrameSource(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, VideoSourceDirectShow videoSource, Utilities.Time.IPrecisionClock clock, VideoFrameCollectorDS videoFrameCollector = null)
            : base(comOwner, windowMessageHandler, videoSource)
        {
            _logger = LoggingService.Default.CreateLogger(this);
            if (clock is Utilities.Time.IDirectshowClock)
                Clock = (Utilities.Time.IDirectshowClock)clock;
            else
                _logger.WarnFormat("DSVideoFrameSourceControl: Provided clock is null or does not support IDirectshowClock, creating own clock instead");
            Clock = Clock ?? new Utilities.Time.PrecisionClockSystemClock();
            _videoSourceDirectShow = videoSource;
            _frameCollector = videoFrameCollector;
            if (_frameCollector != null)
            {
                // The collector must also implement IVideoElementRawBitmapPtr, otherwise this cast
                // throws InvalidCastException during construction.
                _frameCollectorRenderer = new DSVideoRendererSampleGrabberCustom(ComOwner, (IVideoElementRawBitmapPtr)_frameCollector, this, VideoSource.ImageSettingsTransforms)
                {
                    AcceptedVideoPixelFormat = null
                };
            }
        }

        protected override void CustomDispose()
        {
            base.CustomDispose();
        }

        public override VideoSourceStatistics GetVideoSourceStatistics()
        {
            return base.GetVideoSourceStatistics();
        }

        /// <summary>
        /// Returns whichever filter the last rendering assigned as the buffering source, or null
        /// before any rendering.
        /// </summary>
        public override IBaseFilter GetVideoSource()
        {
            // the buffering video source is used for the frame collector part 
            return _bufferingVideoSource;
        }

        /// <summary>
        /// Only instantiates the filters and lets each renderer create its parts; nothing is added
        /// to or connected in the graph until CustomGraphRendering.
        /// </summary>
        protected override void CustomGraphCreation()
        {
            base.CustomGraphCreation();
            _cTeeFilter = (IBaseFilter)new InfTee();
            _cVideoDecompressor = InstalledFilters.CreateDirectshowFilter(ScDsFilters.FFDShowDecoder);
            _cVideoCompressor = InstalledFilters.CreateDirectshowFilter(ScDsFilters.FFDShowEncoder);

            _videoConverter.Create();
            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Create(CGraphBuilder);
                }
            }

            if (_frameCollectorRenderer != null)
                _frameCollectorRenderer.Create(CGraphBuilder);
        }

        /// <summary>
        /// Mirrors CustomGraphCreation: it releases the COM filters created there through ComUtils,
        /// which takes the fields by ref, and then destroys the converter and renderers.
        /// </summary>
        protected override void CustomGraphDestruction()
        {
            base.CustomGraphDestruction();
            ComUtils.ReleaseComObject(ref _cTeeFilter);
            ComUtils.ReleaseComObject(ref _cVideoDecompressor);
            ComUtils.ReleaseComObject(ref _cVideoCompressor);

            _videoConverter.Destroy();
            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Destroy();
                }
            }

            if (_frameCollectorRenderer != null)
                _frameCollectorRenderer.Destroy();
        }

        protected override void CustomGraphRendering()
        {
            base.CustomGraphRendering();

            // Refreshes the converter settings before DoResize and UseProcessingFilter are
            // consulted below. Deinterlace starts false and is switched on only when the converter
            // is placed ahead of the tee.
            ConfigureVideoConverter(_videoSourceDirectShow.SettingsCommon, _videoSourceDirectShow.SettingsDirectShow);

            _bufferingVideoSource = CVideoSourceFilter;

            IBaseFilter usedVideoSource = CVideoSourceFilter;
            bool renderOntoVideoRenderer = true;
            // A DVSD or MJPEG output pin marks the source as compressed. In that case the resize
            // converter and the re-encoding compressor are skipped, and the collector connects
            // straight to the tee.
            var dvsdOrMJPEG = DSUtilities.FindPinByMediaType(CVideoSourceFilter, VideoPixelFormat.DVSD.GetDSGuid(), PinDirection.Output);
            var mjpegOrMJPEG = DSUtilities.FindPinByMediaType(CVideoSourceFilter, VideoPixelFormat.MJPEG.GetDSGuid(), PinDirection.Output);
            if (dvsdOrMJPEG != null || mjpegOrMJPEG != null)
                renderOntoVideoRenderer = false;
            // Example: an uncompressed source with DoResize true gets the deinterlacing converter
            // before the tee, so both branches see converted frames. With DoResize false, the
            // converter can still be added later on the renderer branch alone, if
            // UseProcessingFilter is true.
            var useConverter = renderOntoVideoRenderer && _videoConverter.DoResize();
            if (useConverter)
            {
                _videoConverter.Deinterlace = true;
                usedVideoSource = _videoConverter.Render(CGraphBuilder, CCaptureGraphBuilder2, usedVideoSource);
                _bufferingVideoSource = usedVideoSource;
            }

            // The tee is always added and fed from the current source, raw or converted, and every
            // later connection branches from it.
            int rc = DSUtilities.AddFilter(CGraphBuilder, _cTeeFilter);
            DsError.ThrowExceptionForHR(rc);
            rc = DSUtilities.TryConnectDirectVideo(CCaptureGraphBuilder2, usedVideoSource, _cTeeFilter, 0, 0);
            DsError.ThrowExceptionForHR(rc);

            usedVideoSource = _cTeeFilter;
            IBaseFilter usedVideoSourceVR = usedVideoSource;
            if (_frameCollectorRenderer != null)
            {
                _bufferingVideoSource = usedVideoSource;
                // Uncompressed sources pass through the compressor, configured from the named
                // settings resource, before reaching the collector; compressed sources reach the
                // collector directly from the tee.
                if (renderOntoVideoRenderer)
                {
                    rc = DSUtilities.AddFilter(CGraphBuilder, _cVideoCompressor);
                    DsError.ThrowExceptionForHR(rc);
                    DSEncoderFFDShow.LoadFilterSettings(_cVideoCompressor, "GraphComponents.Encoder.FFDShowEncSettings.ffdsenc_huffyuv.settings");
                    rc = DSUtilities.TryConnectDirectVideo(CCaptureGraphBuilder2, usedVideoSource, _cVideoCompressor, 0, 0);
                    DsError.ThrowExceptionForHR(rc);

                    _frameCollectorRenderer.Add(CGraphBuilder);
                    _frameCollectorRenderer.Connect(CCaptureGraphBuilder2, _cVideoCompressor, 0);
                }
                else
                {
                    _frameCollectorRenderer.Add(CGraphBuilder);
                    _frameCollectorRenderer.Connect(CCaptureGraphBuilder2, usedVideoSource, 0);
                }
            }

            // Zero renderers is allowed, since the loops below then do nothing. More than one
            // throws, and by this point the collector branch is already connected.
            lock (VideoRenderers)
            {
                //if more than one video renderer needed, need to insert a new infTee before to branch out, refactor grapApiClasses to create a video source and a
                //sourceFilter better, because a video renderer is the source for one graph and the video source the source for the other graph.
                if (VideoRenderers.Count > 1)
                    throw new Exception("DSGraphFrameSource only supports one video renderer");
            }

            // When no converter sits ahead of the tee, the processing filter is inserted on the
            // renderer branch only, if it is needed. Its trailing argument is 0 without a
            // collector and 1 with one, so it never repeats the 0 used for the collector's tee
            // connection.
            if (!useConverter)
            {
                if (_videoConverter.UseProcessingFilter())
                {
                    usedVideoSourceVR = _videoConverter.Render(CGraphBuilder, CCaptureGraphBuilder2, usedVideoSourceVR, _frameCollector == null ?0 : 1);
                }
                lock (VideoRenderers)
                {
                    foreach (var videoRenderer in VideoRenderers)
                    {
                        videoRenderer.Add(CGraphBuilder);
                       
                        videoRenderer.Connect(CCaptureGraphBuilder2, usedVideoSourceVR, 0);
                    }
                }
            }
            else
            {
                // When the converter sits before the tee, renderers are connected with argument 1
                // whether or not a collector is present.
                lock (VideoRenderers)
                {
                    foreach (var videoRenderer in VideoRenderers)
                    {
                        videoRenderer.Add(CGraphBuilder);
                        videoRenderer.Connect(CCaptureGraphBuilder2, usedVideoSourceVR, 1);
                    }
                }
            }


            // Without a collector, the buffering source is the renderer's upstream filter: the
            // tee, or the processing filter if one was rendered.
            if (_frameCollectorRenderer == null)
            {
                _bufferingVideoSource = usedVideoSourceVR;
            }
        }

        /// <summary>
        /// Disconnects the converter, then the renderers, then the collector's renderer; the COM
        /// filters created in CustomGraphCreation are released only in CustomGraphDestruction.
        /// </summary>
        protected override void CustomGraphDerendering()
        {
            base.CustomGraphDerendering();
            _videoConverter.Derender();
            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Disconnect();
                }
            }
            if (_frameCollectorRenderer != null)
                _frameCollectorRenderer.Disconnect();
        }

        #region IVideoFrameCaptureSourceDSInterfaces

        /// <summary>
        /// StartTime is reported as the offset for samples, whose timestamps MediaSamplesTimeType
        /// declares to be stream time.
        /// </summary>
        public TimeSpan MediaSamplesTimeOffset
        {
            get { return StartTime; }
        }

        public TimeBaseEnum MediaSamplesTimeType { get { return TimeBaseEnum.StreamTime; } }
        #endregion

        #region IVideoViewEndpoint Interface members

        public void Open()
        {
            RenderGraph();
        }

        public void Start()
        {
            base.Run();
        }

        public void Stop()
        {
            base.Stop();
        }

        public void Pause()
        {
            base.Pause();
        }

        public void Close()
        {
            DerenderGraph();
        }

        /// <summary>
        /// Reads the base _graphRendered flag instead of keeping separate state.
        /// </summary>
        public bool IsOpen()
        {
            return _graphRendered;
        }

        public bool IsStarted
        {
            get { return Running; }
        }

        public VideoSource VideoSource { get { return base.VideoSource; } }

        #endregion

        #region Configuration

        /// <summary>
        /// Created on first access through ThreadSafeWrapper around this instance and ComOwner,
        /// then cached, so GetConfig returns the same object each time afterwards.
        /// </summary>
        private IDirectshowConfigurator Configurator
        {
            get { return _videoConfigurator ?? (_videoConfigurator = Utilities.Threads.ThreadSafeWrapper.Wrapper.Create<IDirectshowConfigurator>(this, ComOwner)); }
        }
        public IVideoSourceConfigurator GetConfig()
        {
            return Configurator;
        }

        #endregion


        /// <summary>
        /// Runs at the start of every render, so settings changed since the last render take effect
        /// on the next one.
        /// </summary>
        void ConfigureVideoConverter(VideoSourceSettingsCommon sourceSettingsCommon, VideoSourceSettingsDirectShow sourceSettingsDirectShow)
        {
            _videoConverter.InputInterlacedMode = sourceSettingsCommon.InterlacedInputMode;
            _videoConverter.Deinterlace = false;
            _videoConverter.Resize = sourceSettingsDirectShow.ResizeSource;
        }
    }
}
