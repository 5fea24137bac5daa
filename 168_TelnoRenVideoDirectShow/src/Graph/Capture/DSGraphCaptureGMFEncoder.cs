using System.ComponentModel;
using DirectShowLib;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Definitions.TelnoRen;
using TelnoRen.Video.DirectShow.GraphComponents.Encoder;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph.Capture
{
    /// <summary>
    /// Encoding half of the GMF capture: a GMF bridge source, fed from the buffering graph's sink
    /// once the controller bridges the two graphs, goes (through a decoder when the camera's video
    /// is DV or MJPEG) to an infinite tee, whose outputs feed the FFDShow encoder writing
    /// DestinationFileName as an AVI file and the renderers that show the frames being encoded.
    /// </summary>
    public class DSGraphCaptureGMFEncoder : DSGraph, IGraphCaptureToFile
    {
        private IDShowStreamGMFBridgeController2 _gmfController;
        private IBaseFilter _cSourceGraphSinkFilter;
        private IBaseFilter _cSourceFilter;
        private IBaseFilter _cTeeFilter;
        private IBaseFilter _cVideoDecompressor;
        private readonly DSEncoderFFDShow _videoEncoder = new DSEncoderFFDShow();
        private string _destinationFileName;

        /// <summary>
        /// sourceGraphSinkFilter is the GMF sink of the buffering graph this graph is bridged to;
        /// the clock should be the one that graph runs on.
        /// </summary>
        public DSGraphCaptureGMFEncoder(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IDShowStreamGMFBridgeController2 gmfController, IBaseFilter sourceGraphSinkFilter, IDirectshowClock clock)
            : base(comOwner, windowMessageHandler)
        {
            _gmfController = gmfController;
            _cSourceGraphSinkFilter = sourceGraphSinkFilter;
            Clock = clock;
        }

        /// <summary>
        /// The GMF bridge source of this graph; it exists once the graph is created (Render).
        /// </summary>
        public IBaseFilter SourceFilter
        {
            get { return _cSourceFilter; }
        }

        /// <summary>
        /// The file the video is written to. Setting it takes the rendered filters down, so the
        /// next Render writes to the new name.
        /// </summary>
        public string DestinationFileName
        {
            get { return _destinationFileName; }
            set
            {
                _destinationFileName = value;
                DerenderGraph();
            }
        }

        /// <summary>
        /// Builds and connects the graph; throws when that fails.
        /// </summary>
        public void Render()
        {
            if (!RenderGraph())
                throw new VideoExceptionDS(VideoErrorEnum.CaptureInitialization,
                                           new VideoException("DSGraphCaptureGMFEncoder.Render: could not render the encoding graph to " + DestinationFileName));
        }

        /// <summary>
        /// Shows the frames being encoded in the endpoint, untransformed.
        /// </summary>
        public void AddVideoWindow(IVideoEndpoint videoEndpoint)
        {
            AddVideoWindow(videoEndpoint, ImageProcessingTransforms.Default);
        }

        /// <summary>
        /// The bridge puts its source into this graph; it is taken out again at once and only added
        /// back while rendering.
        /// </summary>
        protected override void CustomGraphCreation()
        {
            base.CustomGraphCreation();

            var hr = _gmfController.InsertSourceFilter(_cSourceGraphSinkFilter, CGraphBuilder, out _cSourceFilter);
            DsError.ThrowExceptionForHR(hr);
            CGraphBuilder.RemoveFilter(_cSourceFilter);

            _cTeeFilter = (IBaseFilter)new InfTee();
            _cVideoDecompressor = InstalledFilters.CreateDirectshowFilter(ScDsFilters.FFDShowDecoder);
            _videoEncoder.Create();

            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Create(CGraphBuilder);
                }
            }
        }

        protected override void CustomGraphRendering()
        {
            base.CustomGraphRendering();

            var hr = CGraphBuilder.AddFilter(_cSourceFilter, "GMF Source");
            DsError.ThrowExceptionForHR(hr);
            var usedVideoSource = _cSourceFilter;

            // DV and MJPEG frames are buffered as the camera sends them; they are decoded before
            // the encoder.
            var dvsd = DSUtilities.FindPinByMediaType(_cSourceFilter, VideoPixelFormat.DVSD.GetDSGuid(), PinDirection.Output);
            var mjpeg = DSUtilities.FindPinByMediaType(_cSourceFilter, VideoPixelFormat.MJPEG.GetDSGuid(), PinDirection.Output);
            if (dvsd != null || mjpeg != null)
            {
                hr = DSUtilities.AddFilter(CGraphBuilder, _cVideoDecompressor);
                DsError.ThrowExceptionForHR(hr);
                hr = DSUtilities.TryConnectDirect(CCaptureGraphBuilder2, usedVideoSource, _cVideoDecompressor);
                DsError.ThrowExceptionForHR(hr);
                usedVideoSource = _cVideoDecompressor;
            }

            hr = DSUtilities.AddFilter(CGraphBuilder, _cTeeFilter);
            DsError.ThrowExceptionForHR(hr);
            hr = DSUtilities.TryConnectDirectVideo(CCaptureGraphBuilder2, usedVideoSource, _cTeeFilter);
            DsError.ThrowExceptionForHR(hr);

            // The file name is given to the encoder before Render, which makes the file writer.
            _videoEncoder.OutputFileName = DestinationFileName;
            _videoEncoder.Render(CGraphBuilder, CCaptureGraphBuilder2, _cTeeFilter, null, true, false);

            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Add(CGraphBuilder);
                    videoRenderer.Connect(CCaptureGraphBuilder2, _cTeeFilter, 0);
                }
            }
        }

        protected override void CustomGraphDerendering()
        {
            base.CustomGraphDerendering();
            _videoEncoder.Derender(CGraphBuilder, CCaptureGraphBuilder2, _cTeeFilter, null);
            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Disconnect();
                }
            }
        }

        protected override void CustomGraphDestruction()
        {
            base.CustomGraphDestruction();
            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Destroy();
                }
            }
            _videoEncoder.Destroy();
            ComUtils.ReleaseComObject(ref _cSourceFilter);
            ComUtils.ReleaseComObject(ref _cTeeFilter);
            ComUtils.ReleaseComObject(ref _cVideoDecompressor);
        }

        protected override void CustomDispose()
        {
            base.CustomDispose();
            _gmfController = null;
            _cSourceGraphSinkFilter = null;
        }
    }
}
