using System;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    using TelnoRen.Services.Logging;
    using TelnoRen.Utilities;
    using TelnoRen.Video.Interfaces;
    using System.ComponentModel;
    using DirectShowLib;
    using MediaType = DirectShowLib.MediaType;

    #region VMR 9

    /// <summary>
    /// Draws video into the element's window through VMR-9 in windowless mode. It keeps the video
    /// rectangle matched to the element's client area and reports the native video size once
    /// connected.
    /// </summary>
    public class DSVideoRendererHwndVMR9 : DSVideoRendererBase
    {
        public IVMRWindowlessControl9 vmr9Control = null;

        public new IVideoElementHwnd VideoElement
        {
            get { return base.VideoElement as IVideoElementHwnd; }
        }

        /// <summary>
        /// This starts as a no-op, so Connect can invoke it without a null check. The accessors
        /// below only combine or remove subscriber delegates, so the no-op stays in the list.
        /// </summary>
        private Action<int, int, int, int> NativeVideoSizeChangedDel = (a, b, c, e) => { };

        public DSVideoRendererHwndVMR9(ISynchronizeInvoke owner, IVideoElementHwnd element, IGraphVideo dsGraph)
            : base(owner, element, dsGraph)
        {
        }

        public override void Create(IGraphBuilder CGraphBuilder)
        {
            // Create acts only once. An existing filter keeps its configuration.
            if (VideoFilter == null)
            {
                VideoFilter = (IBaseFilter)new VideoMixingRenderer9();

                IVMRFilterConfig9 config9 = VideoFilter as IVMRFilterConfig9;

                if (config9 != null)
                {
                    // The rendering mode has to be chosen before the filter's pins connect.
                    // Windowless mode makes VMR-9 draw into the clipping window set in Connect
                    // instead of opening its own.
                    int hr = config9.SetRenderingMode(VMR9Mode.Windowless);
                    DsError.ThrowExceptionForHR(hr);

                    hr = config9.SetNumberOfStreams(1);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, int i)
        {
            // This guard also keeps HandleWindowEvent from being subscribed to the element twice.
            if (Connected == false)
            {
                vmr9Control = VideoFilter as IVMRWindowlessControl9;

                if (vmr9Control != null)
                {
                    // The clipping window and position are set before RenderStream, so the first
                    // frames already land in the element's client area.
                    int hr = vmr9Control.SetVideoClippingWindow(VideoElement.Hwnd);
                    DsError.ThrowExceptionForHR(hr);

                    hr = vmr9Control.SetVideoPosition(null, new DsRect(VideoElement.ClientRectangle));
                    DsError.ThrowExceptionForHR(hr);
                }

                int ihr = captureGraphBuilder2.RenderStream(null, MediaType.Video, filter, null, VideoFilter);
                DsError.ThrowExceptionForHR(ihr);

                Connected = true;

                if (vmr9Control != null)
                {
                    int arx, ary, x, y;

                    // The native size is read only after RenderStream has connected the pins.
                    // Subscribers get the four values in the order GetNativeVideoSize returns
                    // them: width, height, aspect-ratio width, aspect-ratio height.
                    ihr = vmr9Control.GetNativeVideoSize(out arx, out ary, out x, out y);
                    DsError.ThrowExceptionForHR(ihr);

                    NativeVideoSizeChangedDel(arx, ary, x, y);
                }

                // Subscribe first, then apply one MoveResize by hand, so the video fits the
                // current client rectangle without waiting for a window event.
                VideoElement.VideoElementChange += new VideoElementEvent(HandleWindowEvent);
                HandleWindowEvent(VideoRendererEvent.MoveResize, null);
            }
        }

        public event Action<int, int, int, int> NativeVideoSizeChanged
        {
            add
            {
                Action<int, int, int, int> prevHandler;
                Action<int, int, int, int> currentHandler = NativeVideoSizeChangedDel;
                // Lock-free update. If another thread swapped the delegate between the read and
                // CompareExchange, the loop retries on the fresh value, so concurrent subscribes
                // and unsubscribes lose no handler.
                do
                {
                    prevHandler = currentHandler;
                    Action<int, int, int, int> newHandler = (Action<int, int, int, int>)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<Action<int, int, int, int>>(ref NativeVideoSizeChangedDel, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                Action<int, int, int, int> prevHandler;
                Action<int, int, int, int> currentHandler = NativeVideoSizeChangedDel;
                do
                {
                    prevHandler = currentHandler;
                    Action<int, int, int, int> newHandler = (Action<int, int, int, int>)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<Action<int, int, int, int>>(ref NativeVideoSizeChangedDel, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        public override void Reset()
        {
            // Calls from other threads are queued on the owner with BeginInvoke and do not wait.
            // The position is applied later, on the owner's thread.
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(Reset), new object[0]);
                return;
            }

            if (VideoFilter != null)
            {
                vmr9Control = VideoFilter as IVMRWindowlessControl9;

                if (vmr9Control != null)
                {
                    int hr = vmr9Control.SetVideoPosition(null, new DsRect(VideoElement.ClientRectangle));
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        public void HandleWindowEvent(VideoRendererEvent eventType, object arg)
        {
            // Move and MoveResize both just re-fit the video to the client rectangle. Any other
            // event is ignored.
            switch (eventType)
            {
                case VideoRendererEvent.Move:
                case VideoRendererEvent.MoveResize:
                    videoMoveResize();
                    break;

                case VideoRendererEvent.Paint:
                    VideoPaint(arg);
                    break;

                case VideoRendererEvent.DisplayModeChange:
                    VideoDisplayModeChange();
                    break;

                default: break;
            }
        }
        /*
         * It is not necessary to implement the IBasicVideo DisplayModeChange backwards-compatibility
         * method for VMR-9 because VMR-9 is Microsoft DirectX-aware. When you switch the adapter display mode, 
         * VMR-9 detects the spatial and color format and forwards the new mode to the video renderer.
         * However, to ensure that a windowless owner draws distinct colors between the window and the border,
         * it is still necessary to use the IVMRWindowlessControl9::SetBorderColor method.
         * Also, when VMR-9 is in windowless mode, its owner must still call the IVMRWindowlessControl9::DisplayModeChanged 
         * method whenever the adapter display mode is switched.
         * 
         * You can determine if the adapter display mode has been changed by listening for WM_DISPLAYCHANGE messages.
         * A change destroys all surfaces created by VMR-9 because they are associated with the adapter display mode.
         * For this reason, the VMR destroys all allocated surfaces 
         * and then sets a flag that forces it to reallocate them on the next call to the IVMRSurfaceAllocatorNotify9::AllocateSurface method.
         * In addition, applications must also call VMR-9's IVMRWindowlessControl9::DisplayModeChanged method. 
         * The DisplayModeChanged method must be called for cached mixer settings, such as mixing preferences, aspect ratio, 
         * and so on, to take effect, or for display mode switches to occur during fullscreen playback. 
         * The DisplayModeChanged function reloads the default mixer state settings so that artifacts caused 
         * by the prior adapter display mode are removed.
         */

        private void VideoDisplayModeChange()
        {
            Log.Video.Debug("displaymodechange");

            vmr9Control = VideoFilter as IVMRWindowlessControl9;

            // Windowless VMR-9 needs this call after every adapter display mode change.
            if (vmr9Control != null)
                vmr9Control.DisplayModeChanged();
        }

        private void VideoPaint(object arg)
        {
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action<object>(VideoPaint), new object[] { arg });
                return;
            }
        }

        private void videoMoveResize()
        {
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(videoMoveResize), new object[0]);
                return;
            }

            // The control is re-read only when a filter exists. Otherwise the last cached control
            // is used, and nothing happens if there never was one.
            if (VideoFilter != null)
            {
                vmr9Control = VideoFilter as IVMRWindowlessControl9;
            }

            if (vmr9Control != null)
            {
                int hr = vmr9Control.SetVideoPosition(null, new DsRect(VideoElement.ClientRectangle));
                DsError.ThrowExceptionForHR(hr);
            }
        }
    }
    #endregion
}
