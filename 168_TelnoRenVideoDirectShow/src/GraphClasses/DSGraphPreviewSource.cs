/*
 * Builds a live preview graph in which the DSGraphSourceFilter hooks place an infinite tee after
 * the source filter and connect each registered renderer to it. Creation makes the tee; rendering
 * adds it, routes the source into it, saves the capture pin's media type and then creates, adds
 * and connects the renderers; destruction releases the tee. Start, Stop and Pause map the preview
 * interface onto the base graph's Run, Stop and Pause.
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
    public class DSGraphPreviewSource : DSGraphSourceFilter, IVideoPreviewSource, IVideoWindow, IDisposable
    {
        private IBaseFilter _cTeeFilter;

        public DSGraphPreviewSource(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IVideoSource sourceFilter, IReferenceClock clock)
            : base(comOwner, windowMessageHandler, sourceFilter)
        {
            // The clock is stored for the base graph, and customDispose only sets it to null.
            _cGraphClock = clock;
        }

        protected override bool customDispose()
        {
            var ret = base.customDispose();

            _cGraphClock = null;

            return ret;
        }


        protected override bool customGraphCreation()
        {
            var ret = base.customGraphCreation();

            //Try to do a live preview of the video locally
            //By creating a plain infinite trannison tee (used to pass frames to next renderer automatically)
            _cTeeFilter = new InfTee() as IBaseFilter;

            return ret;
        }

        protected override bool customGraphDestruction()
        {
            var ret = base.customGraphDestruction();

            DSGraph.ReleaseComObject(ref _cTeeFilter);

            return ret;
        }


        protected override bool customGraphRendering()
        {
            // The base rendering result is not used; true comes back only when the tee exists,
            // since each failure below throws.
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

                IPin vPin;

                try
                {
                    //Manually save the frame rate of the camera when it was connected, just in case windows forgets 
                    vPin = DsFindPin.ByCategory(_cVideoSourceFilter, PinCategory.Capture, 0);

                    if (vPin != null)
                    {
                        // Frees the earlier media type before replacing it with the one the first
                        // Capture pin is connected with.
                        if (VideoSourceAMMediaType != null) DsUtils.FreeAMMediaType(VideoSourceAMMediaType);
                        VideoSourceAMMediaType = new AMMediaType();
                        vPin.ConnectionMediaType(VideoSourceAMMediaType);

                    }

                }
                catch (Exception ex)
                {
                    // Any failure while reading the media type is thrown again as a plain
                    // Exception carrying the original exception's text.
                    throw new Exception("Could not get frame rate by manually getting the mediatype and extracting the frame rate: " + ex);
                }

                // Create and Add run under the renderer list lock; ConnectAll then links each
                // renderer to the tee and is skipped when none is registered.
                lock (_videoRenderers.renderers)
                {

                    _videoRenderers.CreateAll();
                    _videoRenderers.AddAll(_cGraphBuilder);
                }


                if (_videoRenderers.Count() > 0)
                    _videoRenderers.ConnectAll(_cCaptureGraphBuilder2, _cTeeFilter);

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

        #region IVideoPreviewSource Members

        public void Stop()
        {
            base.Stop();
        }



        public void Start()
        {
            // Start maps to the inherited Run.
            Run();
        }


        public void Pause()
        {
            base.Pause();
        }


        #endregion





    }
}
