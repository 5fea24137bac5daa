/*
 * Copies one monitor's area of the screen into a bitmap of the same size using GDI BitBlt on
 * device contexts. The bitmap and its Graphics are created and disposed within each Capture call.
 */
using TelnoRen.Utilities.Interop.Win32;

using System;
using System.Drawing;
using System.Threading;

namespace TelnoRen.Video.Screen
{
    public class VideoScreenCaptureSource
    {
        /// <summary>
        /// The GDI SRCCOPY raster operation, which copies source pixels to the destination
        /// unchanged.
        /// </summary>
        private const uint SrcCopy = 0x00CC0020;

        private readonly TelnoRen.Utilities.Windowing.Monitor _monitor;

        public VideoScreenCaptureSource(TelnoRen.Utilities.Windowing.Monitor monitor) 
        {
            this._monitor = monitor;
        }

        public void Capture()
        {
            // A device context for the whole screen; BitBlt copies from the monitor's own origin
            // within it.
            var hdcSrc =
                                  User32.GetDC(IntPtr.Zero);

            // Sized to the monitor's full area, so copying to 0,0 fills the bitmap exactly.
            using (Bitmap bmp = new Bitmap(_monitor.FullArea.Width, _monitor.FullArea.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {

                    // get a device context for our bitmap
                    IntPtr hdcDest = g.GetHdc();

                    // bitblt over
                    Gdi32.BitBlt(hdcDest,
                        0, 0,
                        bmp.Width, bmp.Height,
                        hdcSrc,
                        _monitor.FullArea.X, _monitor.FullArea.Y,
                        SrcCopy);

                    // The screen context from GetDC with a null window is released the same way,
                    // and the bitmap's context is returned before the Graphics is disposed.
                    User32.ReleaseDC(IntPtr.Zero, hdcSrc);
                    g.ReleaseHdc(hdcDest);
                }
            }
        }
    }
}
