/*
 * Shows video in a forms control through the Video Mixing Renderer 9 in windowless mode. Create
 * makes the renderer and sets windowless mode with one stream. Connect points it at the element's
 * window handle and client rectangle, renders the upstream filter into it and subscribes to the
 * element's change events. Those events then drive resizing, repainting and display-mode
 * notifications, and each handler fetches the windowless control interface from the filter again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

using TelnoRen.Common;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.GUI;
using TelnoRen.Video.GUI.Forms;
using TelnoRen.Video.Interfaces;

using DirectShowLib;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    public class VideoRendererVMR9 : VideoRendererBase
    {
        // VMR9
        public IVMRWindowlessControl9 videoWindow;
        /// <summary>
        /// The graph cast to DSGraph; its Running flag decides whether a paint repaints the video.
        /// </summary>
        protected DSGraph dsGraph;

        // Access video element as a form
        public VideoElementForms VideoElement
        {
            get { return base.VideoElement as VideoElementForms; }
        }

        public VideoRendererVMR9(ISynchronizeInvoke owner, IVideoElementForms element, IGraph dsGraph)
            : base(owner, element)
        {
            this.dsGraph = dsGraph as DSGraph;
        }

        public override void Create()
        {
            if (_videoFilter == null)
            {
                // Create VMR9 and configure it as a windowless control
                _videoFilter = new VideoMixingRenderer9() as IBaseFilter;
                var confVMR = _videoFilter as IVMRFilterConfig9;
                if (confVMR != null)
                {
                    int hr;
                    // Windowless mode is set at creation because the VMR9 rendering mode has to be
                    // chosen before its pins are connected.
                    hr = confVMR.SetRenderingMode(VMR9Mode.Windowless);
                    DsError.ThrowExceptionForHR(hr);
                    hr = confVMR.SetNumberOfStreams(1);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter)
        {
            if (!Connected)
            {
                // Set the video window
                videoWindow = _videoFilter as IVMRWindowlessControl9;
                if (videoWindow != null)
                {
                    int hr = 0;
                    // The clipping window and target rectangle are set before RenderStream, so
                    // drawing goes to the element's window and area from the start.
                    hr = videoWindow.SetVideoClippingWindow(VideoElement.Hwnd);
                    DsError.ThrowExceptionForHR(hr);
                    hr = videoWindow.SetVideoPosition(null, VideoElement.ClientRectangle);
                    DsError.ThrowExceptionForHR(hr);
                }

                int hr2 = captureGraphBuilder2.RenderStream(null, null, filter, null, _videoFilter);
                DsError.ThrowExceptionForHR(hr2);

                Connected = true;

                // After subscribing, one PositionChanged call applies the current client rectangle
                // right away.
                VideoElement.VideoElementChange += hWindow_event;
                hWindow_event(VideoRendererEvent.PositionChanged, null);
            }
        }

        public override void Reset()
        {
            if (_videoFilter != null)
            {
                videoWindow = _videoFilter as IVMRWindowlessControl9;
                if (videoWindow != null)
                {
                    int hr = videoWindow.SetVideoPosition(null, VideoElement.ClientRectangle);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        public override void hWindow_event(VideoRendererEvent eventType, object arg)
        {
            // Size and PositionChanged both fit the video to the client rectangle; event types not
            // listed here are ignored.
            switch (eventType)
            {
                case VideoRendererEvent.Size:
                case VideoRendererEvent.PositionChanged:
                    videoMoveResize();
                    break;
                case VideoRendererEvent.Paint:
                    videoPaint(arg);
                    break;
                case VideoRendererEvent.DisplayModeChange:
                    videoDisplayModeChange();
                    break;
            }
        }

        private void videoDisplayModeChange()
        {
            Log.Debug("displaymodechange");
            videoWindow = _videoFilter as IVMRWindowlessControl9;
            if (videoWindow != null)
            {
                // Tells the renderer that the monitor's display mode changed so it can adapt its
                // output.
                videoWindow.DisplayModeChanged();
            }
        }

        private delegate void videoPaintDelegate(object arg);

        private void videoPaint(object arg)
        {
            // Render if we're connected AND running
            IntPtr hdc = IntPtr.Zero;
            System.Drawing.Graphics gr = null;

            gr = VideoElement.FormsControl.CreateGraphics();
            hdc = gr.GetHdc();

            if (hdc != IntPtr.Zero)
            {
                if (_videoFilter != null)
                {
                    videoWindow = _videoFilter as IVMRWindowlessControl9;
                    if (videoWindow != null && dsGraph.Running)
                    {
                        int hr = videoWindow.RepaintVideo(VideoElement.Hwnd, hdc);
                        DsError.ThrowExceptionForHR(hr);
                    }
                }
            }
            // The device context is handed back to the Graphics before that Graphics is disposed.
            gr.ReleaseHdc(hdc);
            gr.Dispose();
        }

        private void videoMoveResize()
        {
            // If _videoFilter is null, a windowless control kept from an earlier call is reused
            // when there is one.
            if (_videoFilter != null)
            {
                videoWindow = _videoFilter as IVMRWindowlessControl9;
            }
            if (videoWindow != null)
            {
                int hr = videoWindow.SetVideoPosition(null, VideoElement.ClientRectangle);
                DsError.ThrowExceptionForHR(hr);
            }
        }
    }
}
