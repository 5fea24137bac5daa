using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.Interop.Win32
{
    /// <summary>
    /// P/Invoke declarations of user32.dll.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>What MonitorFromWindow returns when the window is on no monitor.</summary>
        public enum MonitorFromWindowFlags
        {
            DefaultToNull = 0,
            DefaultToPrimary = 1,
            DefaultToNearest = 2
        }

        /// <summary>MONITORINFO: the monitor's rectangle, its work area and whether it is the primary one.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        /// <summary>The monitor the window is on (most of).</summary>
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, MonitorFromWindowFlags dwFlags);

        /// <summary>Fills the monitor's rectangles; false when the handle is no monitor.</summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);
    }
}
