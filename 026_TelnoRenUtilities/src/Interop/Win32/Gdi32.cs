using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.Interop.Win32
{
    /// <summary>
    /// P/Invoke declarations of gdi32.dll.
    /// </summary>
    public static class Gdi32
    {
        /// <summary>
        /// Copies a width x height block of pixels from the source device context to the destination one, combined by
        /// the raster operation rop (SRCCOPY copies them unchanged).
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height,
                                         IntPtr hdcSrc, int xSrc, int ySrc, uint rop);
    }
}
