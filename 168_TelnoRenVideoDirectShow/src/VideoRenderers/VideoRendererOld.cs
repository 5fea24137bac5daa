/*
 * Windowed video renderer that embeds a Video Mixing Renderer's window in a Windows Forms video
 * element. Create makes the filter once, Connect renders the upstream filter into it and parents
 * its window to the element's handle, and the element's move and size events keep that window
 * matched to the element's client area.
 */
using TelnoRen.Video.DirectShow.Utilities;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.GUI;
using System.ComponentModel;
using TelnoRen.Video.GUI.Forms;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    public class VideoRendererOld : VideoRendererBase
    {
        public VideoRendererOld(ISynchronizeInvoke owner, IVideoElement element)
            :base(owner, element)
        {
            
        }
        /// <summary>
        /// Hides the base property with the Forms-specific element; it is null when the element is
        /// of another type.
        /// </summary>
        public new VideoElementForms VideoElement
        {
            get { return (base.VideoElement as VideoElementForms); }
        }

        #region IVideoRenderer

        public override void Create()
        {
            if (_videoFilter == null)
                this._videoFilter = new VideoMixingRenderer() as IBaseFilter;
        }

        /// <summary>
        /// Runs once per connection: Connected is set right after RenderStream, before the window
        /// is parented and styled.
        /// </summary>
        public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter)
        {
            if (!base.Connected)
            {
                int hr = captureGraphBuilder2.RenderStream(null, null, filter, null, this._videoFilter);
                DsError.ThrowExceptionForHR(hr);

                Connected = true;

                r = this._videoFilter as IVideoWindow;
                hr = r.put_Owner(VideoElement.Hwnd);
                DsError.ThrowExceptionForHR(hr);

                //During fullscreen, messages are sent to our VideoWindow (hWnd) instead of the one we've assigned
                //to Owner, unless we set the MessageDrain
                hr = r.put_MessageDrain(VideoElement.Hwnd);
                DsError.ThrowExceptionForHR(hr);

                hr = r.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
                DsError.ThrowExceptionForHR(hr);

                // The window stays hidden while it is parented and first sized, then shown.
                hr = r.put_Visible(OABool.False);
                DsError.ThrowExceptionForHR(hr);

                this.VideoElement.VideoElementChange += new VideoElementEvent(hWindow_event);

                //Just to fit the video the first time
                hWindow_event(VideoRendererEvent.ElementSized, null);

                hr = r.put_Visible(OABool.True);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Re-parents the existing window and sizes it from 0,0 to the client size, ignoring the
        /// client rectangle's Left and Top, unlike the event handler.
        /// </summary>
        public override void Reset()
        {
            if (this._videoFilter != null)
            {
                r = this._videoFilter as IVideoWindow;
                int hr = r.put_Owner(VideoElement.Hwnd);
                DsError.ThrowExceptionForHR(hr);

                hr = r.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
                DsError.ThrowExceptionForHR(hr);

                hr = r.SetWindowPosition(0, 0, VideoElement.ClientRectangle.Width, VideoElement.ClientRectangle.Height);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Only move and size events reposition the window, and nothing happens before Connect or
        /// Reset has obtained the IVideoWindow.
        /// </summary>
        public override void hWindow_event(VideoRendererEvent eventType, object arg)
        {
            if (r != null)
            {
                if ((eventType == VideoRendererEvent.ElementMove) || (eventType == VideoRendererEvent.ElementSized))
                {
                    int hr = r.SetWindowPosition(VideoElement.ClientRectangle.Left, VideoElement.ClientRectangle.Top,
                        VideoElement.ClientRectangle.Width, VideoElement.ClientRectangle.Height);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        #endregion
    }
}
