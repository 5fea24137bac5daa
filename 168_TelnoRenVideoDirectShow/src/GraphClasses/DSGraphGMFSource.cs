/*
 * Builds a source graph that splits the source video with an infinite tee, sending one branch into
 * a sink filter supplied by a GMF bridge controller and the others to the registered renderers. It
 * plugs into DSGraphSourceFilter through the custom creation, rendering, derendering, destruction
 * and dispose hooks, and each of these calls the base hook first. Creation gets the sink and a new
 * tee; rendering wires source to tee, tee to sink and tee to renderers; destruction releases both
 * filters.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities.Interop;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.GraphClasses
{
    public class DSGraphGMFSource : DSGraphSourceFilter
    {

        private IDShowStreamGMFBridgeController _cGMFController;
        private IBaseFilter _cSinkFilter;
        private IBaseFilter _cTeeFilter;
        public long StartTime
        {
            get
            {
                // Stays zero when the graph builder does not expose IGraphConfig.
                var lStartTime = (long)0;

                var cGraphConfig = _cGraphBuilder as IGraphConfig;
                if (cGraphConfig != null)
                {
                    cGraphConfig.GetStartTime(out lStartTime);
                }
                return lStartTime;
            }
        }

        public IBaseFilter SinkFilter
        {
            get
            {
                // Reading the sink before the graph exists builds the graph on demand.
                if (_cSinkFilter == null) createGraph();
                return _cSinkFilter;
            }
        }

        public DSGraphGMFSource(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IDShowStreamGMFBridgeController pController, IVideoSource sourceFilter, IReferenceClock clock)
            : base(comOwner, windowMessageHandler, sourceFilter)
        {
            _cGraphClock = clock;
            // The controller and clock are kept as plain references; customDispose sets them to
            // null without releasing either.
            _cGMFController = pController;
        }

        public DSGraphGMFSource(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IDShowStreamGMFBridgeController pController, string sourceFile, IReferenceClock clock)
            : base(comOwner, windowMessageHandler, sourceFile)
        {
            _cGraphClock = clock;
            _cGMFController = pController;
        }

        protected override bool customDispose()
        {
            var ret = base.customDispose();

            _cGMFController = null;
            _cGraphClock = null;

            return ret;
        }


        protected override bool customGraphCreation()
        {
            var ret = base.customGraphCreation();

            //Add the GMF sink filter
            if (_cSinkFilter == null)
            {
                // The controller receives the graph builder and returns the sink, which is then
                // removed from that graph so that customGraphRendering can add it back as GMF Sink
                // once the tee is in place; a negative HRESULT becomes an exception.
                var hr = _cGMFController.InsertSinkFilter(_cGraphBuilder, out _cSinkFilter);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
                _cGraphBuilder.RemoveFilter(_cSinkFilter);
            }

            // A new tee is made on each creation, and destruction releases it.
            _cTeeFilter = new InfTee() as IBaseFilter;

            return ret;
        }

        protected override bool customGraphDestruction()
        {
            var ret = base.customGraphDestruction();

            DSGraph.ReleaseComObject(ref _cSinkFilter);
            DSGraph.ReleaseComObject(ref _cTeeFilter);

            // Setting the field to null makes the next customGraphCreation request a fresh sink.
            _cSinkFilter = null;


            return ret;
        }

        protected override bool customGraphRendering()
        {
            // The base rendering result is not used; this method returns true only when a tee was
            // created, and each failure below throws.
            base.customGraphRendering();


            //If we have a tee filter try to render to that
            if (_cTeeFilter != null)
            {
                var hr = _cGraphBuilder.AddFilter(_cTeeFilter, "Tee Filter");
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                //Use the capture graph to render this filter to the tee
                hr = _cCaptureGraphBuilder2.RenderStream(null, null, _cVideoSourceFilter, null, _cTeeFilter);

                if (hr < 0)
                {
                    // A failed connection from source to tee is reported with this message instead
                    // of the raw HRESULT.
                    throw new Exception("Could not connect to video source, is it already in use?");
                }

                var outputPin = DsFindPin.ByCategory(_cVideoSourceFilter, PinCategory.Capture, 0);

                if (outputPin != null)
                {
                    // Frees the previous media type before a new one replaces it, then fills the
                    // new one from the connected first Capture pin of the source.
                    if (VideoSourceAMMediaType != null) DsUtils.FreeAMMediaType(VideoSourceAMMediaType);
                    VideoSourceAMMediaType = new AMMediaType();
                    outputPin.ConnectionMediaType(VideoSourceAMMediaType);
                }


                if (_cSinkFilter != null)
                {
                    hr = _cGraphBuilder.AddFilter(_cSinkFilter, "GMF Sink");
                    if (hr < 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }

                    // The sink takes a branch of the tee rather than the source output, so it
                    // shares the stream with the renderers.
                    hr = _cCaptureGraphBuilder2.RenderStream(null, null, _cTeeFilter, null, _cSinkFilter);
                    if (hr < 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }

                }

                // Renderers are created and added to the graph under the list lock, then connected
                // to the tee only when at least one exists.
                lock (_videoRenderers.renderers)
                {


                    _videoRenderers.CreateAll();
                    _videoRenderers.AddAll(_cGraphBuilder);
                }


                if (_videoRenderers.Count() > 0) _videoRenderers.ConnectAll(_cCaptureGraphBuilder2, _cTeeFilter);

                return true;
            }
            return false;

        }



        protected override bool customGraphDerendering()
        {
            var ret = base.customGraphDerendering();

            lock (_videoRenderers.renderers)
            {
                // Renderers are cleaned up after the base derendering has run.
                _videoRenderers.Cleanup();
            }

            return ret;
        }
    }
}
