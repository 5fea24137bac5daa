/*
 * Grabs one frame of a video file as a Bitmap. A playback control renders into a capture element
 * in window slot 0. Generate seeks, pauses so that a frame is delivered, and waits for the
 * CapturedBitmap callback to pass the image over through a monitor.
 */
using System.Drawing;
using TelnoRen.Common;
using TelnoRen.Video.DirectShow.GraphClasses;
using System.Threading;
using TelnoRen.Video.GUI;

namespace TelnoRen.Video.DirectShow.Misc
{
    public class VideoBitmapCap
    {
        private DSGraphPlaybackControl playbackControl;
        private VideoElementCapture captureElement;
        private Bitmap bitmap;
        private object bitmapLock = new object();

        public VideoBitmapCap()
        {
            playbackControl = new DSGraphPlaybackControl();
            captureElement = new VideoElementCapture();
            // The handler needs bitmapLock, so while Generate holds the lock it blocks until
            // Monitor.Wait releases it; its Pulse then wakes Generate.
            captureElement.CapturedBitmap += (time, b) =>
                                    {
                                        lock (bitmapLock)
                                        {
                                            bitmap = b;
                                            Monitor.Pulse(bitmapLock);
                                        }
                                    };
            playbackControl.GraphVideoMultiWindow.SetVideoWindow(0, captureElement);       
        }

        public void Dispose()
        {
            DisposeUtils.Dispose(ref playbackControl);
        }
        
        /// <summary>
        /// t is in seconds. The wait lasts at most about one second; on timeout the result is the
        /// bitmap from an earlier call, or null.
        /// </summary>
        public Bitmap Generate(double t, string file)
        {
            captureElement.CaptureTime = t;

            if (playbackControl != null)
            {
                // The lock is taken before loading and seeking, so an early capture cannot pulse
                // before Wait starts.
                Monitor.Enter(bitmapLock);
                try
                {
                    playbackControl.GraphPlaybackControl.SetVideoFile(0, file);
                    // Seconds to 100 ns units, keeping fractions: t = 2.7 gives 2.7 * 1000
                    // * 10000 = 27,000,000.
                    playbackControl.CurrentPosition = (long) (t*1000*10000); // in 100-nanosecond units
                    playbackControl.Pause();

                    // Wait for Bitmap to appear
                    Monitor.Wait(bitmapLock, 1000);
                }
                finally
                {
                    Monitor.Exit(bitmapLock);
                }
            }
            
            return bitmap;
        }
    }
}
