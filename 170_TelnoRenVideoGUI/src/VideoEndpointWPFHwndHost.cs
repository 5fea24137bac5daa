/*
 * A WinForms host that embeds a VideoEndpointForms control in WPF and passes its renderer type and
 * video element through. It overrides window placement so the hosted window is moved with a direct
 * Win32 SetWindowPos call.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using SharpDX.Direct3D9;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.GUI;
using TelnoRen.Video.Direct3D;
using TelnoRen.Video.Utilities;
using TelnoRen.Utilities;
using TelnoRen.Video.Utilities.ImageProcessing;
using TelnoRen.Video.Imaging.ImageProcessing;
using TelnoRen.Video.Common;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.GUI
{
    public class VideoEndpointWPFHwndHost : System.Windows.Forms.Integration.WindowsFormsHost, IVideoEndpointDS, IVideoEndpoint
    {
        /// <summary>
        /// These are SetWindowPos flags: keep the z-order, don't activate the window, and post the
        /// move asynchronously.
        /// </summary>
        private const uint SWP_NOZORDER = 0x4;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_ASYNCWINDOWPOS = 0x4000;
        private VideoEndpointForms _videoEndpointForms;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            // Skipped until the hosted window has a handle. Coordinates are cut to whole pixels by
            // the int casts, so a width of 10.7 becomes 10.
            if (Handle != IntPtr.Zero)
                SetWindowPos(Handle, IntPtr.Zero, (int)rcBoundingBox.X, (int)rcBoundingBox.Y,
                    (int)rcBoundingBox.Width, (int)rcBoundingBox.Height, SWP_NOZORDER | SWP_NOACTIVATE | SWP_ASYNCWINDOWPOS);
        }

        public VideoEndpointWPFHwndHost()
        {
            // Making the forms endpoint the host's Child is what places it inside the WPF tree.
            _videoEndpointForms = new VideoEndpointForms();
            Child = _videoEndpointForms;
        }

        public VideoRendererTypeEnum VideoRendererType
        {
            get { return (_videoEndpointForms.VideoRendererType); }
        }

        public IVideoElement VideoElement
        {
            get { return (_videoEndpointForms.VideoElement); }
        }
    }
}
