using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.DirectShow.Definitions.TelnoRen;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph.Capture
{
    /// <summary>
    /// Buffering half of the GMF capture: the camera feeds an infinite tee, whose outputs go to
    /// the GMF bridge sink (which buffers the frames for the encoding graph) and to the preview
    /// renderers. The sink is made by the bridge controller and is kept until the graph is
    /// destroyed, so an encoding graph can be bridged to it at any time.
    /// </summary>
    public class DSGraphCaptureGMFSource : DSGraphSourceFilter
    {
        private IDShowStreamGMFBridgeController2 _gmfController;
        private IBaseFilter _cSinkFilter;
        private IBaseFilter _cTeeFilter;

        /// <summary>
        /// The video source must be a DirectShow source (the base rejects any other). The clock is
        /// set before the graph is created, so both bridged graphs can run on the same clock; with
        /// none the filter graph manager picks one.
        /// </summary>
        public DSGraphCaptureGMFSource(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IDShowStreamGMFBridgeController2 gmfController, IVideoSource videoSource, IDirectshowClock clock)
            : base(comOwner, windowMessageHandler, videoSource as VideoSourceDirectShow)
        {
            _gmfController = gmfController;
            Clock = clock;
        }

        /// <summary>
        /// The GMF bridge sink of this graph (it implements IBufferTrigger); the graph is created
        /// first if needed, so the sink exists before another graph is bridged to it.
        /// </summary>
        public IBaseFilter SinkFilter
        {
            get
            {
                if (_cSinkFilter == null)
                    CreateGraph();
                return _cSinkFilter;
            }
        }

        /// <summary>
        /// Time of the graph's clock (100 ns ticks) the stream time of the last run started at; the
        /// buffered samples are stamped relative to it.
        /// </summary>
        public new long StartTime
        {
            get { return base.StartTime.Ticks; }
        }

        public double FrameRate
        {
            get { return MaxFrameRate; }
        }

        /// <summary>
        /// Shows the buffered video in the endpoint, with the video source's image transforms.
        /// </summary>
        public void AddVideoWindow(IVideoEndpoint videoEndpoint)
        {
            AddVideoWindow(videoEndpoint, VideoSource.ImageSettingsTransforms);
        }

        /// <summary>
        /// The bridge puts its sink into this graph; it is taken out again at once and only added
        /// back while rendering, behind the tee.
        /// </summary>
        protected override void CustomGraphCreation()
        {
            base.CustomGraphCreation();

            if (_cSinkFilter == null)
            {
                var hr = _gmfController.InsertSinkFilter(CGraphBuilder, out _cSinkFilter);
                DsError.ThrowExceptionForHR(hr);
                CGraphBuilder.RemoveFilter(_cSinkFilter);
            }
            _cTeeFilter = (IBaseFilter)new InfTee();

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

            var hr = DSUtilities.AddFilter(CGraphBuilder, _cTeeFilter);
            DsError.ThrowExceptionForHR(hr);
            hr = DSUtilities.TryConnectDirect(CCaptureGraphBuilder2, CVideoSourceFilter, _cTeeFilter);
            if (hr < 0)
            {
                // The source's output refuses any connection when another program holds the device.
                throw new VideoExceptionDS("DSGraphCaptureGMFSource: Could not connect to video source, is it already in use?",
                                           Marshal.GetExceptionForHR(hr));
            }

            // The sink takes one tee output, so it gets the frames alongside the renderers and does
            // not compete with them for the source pin.
            hr = CGraphBuilder.AddFilter(_cSinkFilter, "GMF Sink");
            DsError.ThrowExceptionForHR(hr);
            hr = CCaptureGraphBuilder2.RenderStream(null, null, _cTeeFilter, null, _cSinkFilter);
            DsError.ThrowExceptionForHR(hr);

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
            lock (VideoRenderers)
            {
                foreach (var videoRenderer in VideoRenderers)
                {
                    videoRenderer.Disconnect();
                }
            }
        }

        /// <summary>
        /// Releases the sink and the tee, so the next creation asks the bridge for a new sink.
        /// </summary>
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
            ComUtils.ReleaseComObject(ref _cSinkFilter);
            ComUtils.ReleaseComObject(ref _cTeeFilter);
        }

        protected override void CustomDispose()
        {
            base.CustomDispose();
            _gmfController = null;
        }
    }
}
