/*
 * Lets a WPF visual serve as a Windows Forms IWin32Window owner by wrapping its HwndSource window
 * handle in a private adapter.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace TelnoRen.Utilities.Extensions
{
    public static class WpfExtensions
    {
        public static System.Windows.Forms.IWin32Window GetIWin32Window(this System.Windows.Media.Visual visual)
        {
            // The visual must already be hosted in an HWND-backed source, because the result is
            // used without a check.
            var hwndSource = PresentationSource.FromVisual(visual) as HwndSource;
            System.Windows.Forms.IWin32Window win = new OldWindow(hwndSource.Handle);
            return win;
        }

        private class OldWindow : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members

            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion
        }
    }
}
