/*
 * Video element that keeps a System.Drawing bitmap sized to the current frame dimensions and
 * offers a capture time and a CapturedBitmap event for listeners. A new bitmap is allocated each
 * time either dimension is set while both are nonzero.
 */
using System;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using System.Drawing;

namespace TelnoRen.Video.GUI
{
    public class VideoElementCapture : VideoElementBitmapBase
    {
        Bitmap bmp;
        private int pixelHeight;
        private int pixelWidth;

        public VideoElementCapture()
        {
            DoUpdate = true;
        }

        /// <summary>
        /// Hides the base property rather than overriding it. Only setting it through a
        /// VideoElementCapture reference allocates the bitmap; setting it through a base or
        /// interface reference writes the base property instead.
        /// </summary>
        public new int PixelHeight
        {
            get
            {
                return pixelHeight;
            }
            set
            {
                pixelHeight = value;
                // Setting width 640 and then height 480 allocates a single 640x480 bitmap on the
                // second setter, because the first sees a zero height.
                if (pixelWidth != 0 && pixelHeight != 0)
                    bmp = new Bitmap(pixelWidth, pixelHeight);
            }
        }

        public new int PixelWidth
        {
            get
            {
                return pixelWidth;
            }
            set
            {
                pixelWidth = value;
                if (pixelWidth != 0 && pixelHeight != 0)
                    bmp = new Bitmap(pixelWidth, pixelHeight);
            }
        }

        #region IVideoElement Methods

        /// <summary>
        /// Returns the number of milliseconds it takes to capture the last video frame.
        /// </summary>
        public double CaptureTime { get; set; }

        public event CapturedBitmapDelegate CapturedBitmap;
        
        #endregion IVideoElement Methods

        #region IDisposable Methods

        public override void Dispose()
        {
        }

        #endregion IDisposable Methods
    }

    /// <summary>
    /// Signature of CapturedBitmap handlers: a time value and the captured bitmap.
    /// </summary>
    public delegate void CapturedBitmapDelegate(long time, Bitmap b);
}
