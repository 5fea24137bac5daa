/*
 * Video element that wraps a MediaBridgeElement WPF control and exposes the native handle of the
 * application's main window. On construction it subscribes to the control's RendererInitialized
 * event, only to log a debug message. Dispose removes that subscription and releases the control
 * reference.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using VideoRendererElement;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.GUI.WPF
{
    public class VideoElementVRE : VideoElementBitmapBase
    {
        #region Fields
        private WindowInteropHelper wih;
        private MediaBridgeElement wpfControl;
        #endregion Fields

        #region Constructor

        public VideoElementVRE(MediaBridgeElement wpfControl)
        {
            // Application.Current.MainWindow must already exist here. The handle is read later
            // through Hwnd and is IntPtr.Zero until that window's native window has been created.
            wih = new WindowInteropHelper(Application.Current.MainWindow);
            this.wpfControl = wpfControl;
            wpfControl.RendererInitialized += RendererInitialized;
        }

        #endregion Constructor

        #region Public Methods

        public override void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (null != wpfControl)
            {
                wpfControl.RendererInitialized -= RendererInitialized;
                wpfControl = null;
            }
        }

        #endregion Public Methods

        #region Private Methods

        void RendererInitialized()
        {
            TelnoRen.Common.Log.Debug("VideoElementVRE Media Element Initialized");
        }

        #endregion Private Methods

        #region Public Properties

        public IntPtr Hwnd
        {
            get { return wih.Handle; }
        }

        #endregion Public Properties
    }
}
