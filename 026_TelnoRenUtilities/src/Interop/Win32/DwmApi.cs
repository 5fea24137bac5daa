using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.Interop.Win32
{
    /// <summary>
    /// P/Invoke declarations of dwmapi.dll (Desktop Window Manager).
    /// </summary>
    public static class DwmApi
    {
        public enum DwmWindowAttribute
        {
            /// <summary>
            /// Numbering starts at 1 and follows declaration order, matching DWMWINDOWATTRIBUTE, so
            /// members must not be reordered or inserted. EXTENDED_FRAME_BOUNDS is 9.
            /// </summary>
            NCRENDERING_ENABLED = 1,
            NCRENDERING_POLICY,
            TRANSITIONS_FORCEDISABLED,
            ALLOW_NCPAINT,
            CAPTION_BUTTON_BOUNDS,
            NONCLIENT_RTL_LAYOUT,
            FORCE_ICONIC_REPRESENTATION,
            FLIP3D_POLICY,
            EXTENDED_FRAME_BOUNDS,
            HAS_ICONIC_BITMAP,
            DISALLOW_PEEK,
            EXCLUDED_FROM_PEEK,
            CLOAK,
            CLOAKED,
            FREEZE_REPRESENTATION
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DwmIsCompositionEnabled();

        /// <summary>
        /// Returns an HRESULT, where 0 is success. cbAttribute must be the size of RECT, 16 bytes.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, out RECT pvAttribute, int cbAttribute);
    }
}
