/*
 * Converts a raw 8-bit Bayer frame into a packed 24- or 32-bit RGB or BGR buffer using the native
 * Pv.ColorInterpolate routine. The public method first ensures the native library is initialized.
 * It then works out the per-line padding of the destination and points three channel pointers into
 * the output buffer in the requested byte order. Finally it describes the source sample as a
 * tFrame, whose Bayer pattern comes from the private extension, pins that description and
 * interpolates while holding a lock on the sample.
 */
using System;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Interop;

namespace TelnoRen.Video.Prosilica.GigE
{
    public static class ProsilicaGigEPixelConverter
    {
        public static void ProsilicaColorInterpolateBayer8(MediaSample videoFrame, VideoPixelFormat toFormat, IntPtr toBuffer, uint toBufferSize)
        {
            // Native interpolation cannot run until the library is initialized, so a false result
            // aborts the conversion with an exception.
            if (!ProsilicaGigEInitialize.Initialize())
                throw new Exception("ProsilicaGigEInitialize.Initialize");

            uint rightBytesPerImageLine = (uint)(videoFrame.MediaType.Width * (toFormat.BitsPerPixel / 8));
            // Destination lines are padded to a multiple of four bytes. For Rgb24 at width 641 a
            // line is 1923 bytes, and (1923 + 3) & ~3 = 1924, so there is one padding byte; at
            // width 640 there is none. BitsPerPixel / 8 is integer division, giving 3 for 24-bit
            // and 4 for 32-bit formats.
            uint rightLinePaddingBytes = ((rightBytesPerImageLine + 3) & (~(uint)3)) - rightBytesPerImageLine;

            IntPtr redDest;
            IntPtr greenDest;
            IntPtr blueDest;
            uint destPixelStride = 2;

            var ptr = toBuffer;
            // Each branch points the three channel pointers at consecutive bytes of the first
            // pixel in output order. The stride passed on is 2 for three-byte pixels and 3 for
            // four-byte ones, and any other format throws before native code is called.
            if (toFormat == VideoPixelFormat.Rgb24)
            {
                unsafe
                {
                    redDest = ptr;
                    greenDest = new IntPtr(ptr.ToInt64() + 1);
                    blueDest = new IntPtr(ptr.ToInt64() + 2);
                    destPixelStride = 2;
                }
            }
            else if (toFormat == VideoPixelFormat.Bgr24)
            {
                unsafe
                {
                    blueDest = (ptr);
                    greenDest = new IntPtr(ptr.ToInt64() + 1);
                    redDest = new IntPtr(ptr.ToInt64() + 2);
                    destPixelStride = 2;
                }
            }
            else if (toFormat == VideoPixelFormat.Rgba32)
            { //color interpolation only output RGB planar, so last byte is skipped.
                unsafe
                {
                    redDest = (ptr);
                    greenDest = new IntPtr(ptr.ToInt64() + 1);
                    blueDest = new IntPtr(ptr.ToInt64() + 2);
                    destPixelStride = 3;
                }
            }
            else if (toFormat == VideoPixelFormat.Bgra32)
            {
                unsafe
                {
                    blueDest = ptr;
                    greenDest = new IntPtr(ptr.ToInt64() + 1);
                    redDest = new IntPtr(ptr.ToInt64() + 2);
                    destPixelStride = 3;
                }
            }
            else
            {
                throw new Exception("Can not convert to this pixel format");
            }

            var frame = new tFrame
            {
                ImageBuffer = videoFrame.BufferPtr,
                ImageSize = videoFrame.BufferUsedSize,
                ImageBufferSize = videoFrame.BufferUsedSize,
                BitDepth = (uint)videoFrame.MediaType.PixelFormat.BitsPerPixel,
                Width = (uint)videoFrame.MediaType.Width,
                Height = (uint)videoFrame.MediaType.Height,
                Format = tImageFormat.eFmtBayer8,
                BayerPattern = videoFrame.MediaType.PixelFormat.VideoColorFilter.GetBayerPixelFormat(),
            };

            // The frame description is pinned so the native call receives a fixed address, and the
            // handle is released once the call returns.
            var s = System.Runtime.InteropServices.GCHandle.Alloc(frame, System.Runtime.InteropServices.GCHandleType.Pinned);

            // Without a source buffer the interpolation is skipped and the destination is left
            // untouched. The lock stops other code that locks the same sample from running during
            // the read.
            if (videoFrame.BufferPtr != IntPtr.Zero)
            {
                {
                    lock (videoFrame)
                    {
                        Pv.ColorInterpolate(s.AddrOfPinnedObject(), redDest, greenDest, blueDest, destPixelStride, rightLinePaddingBytes);
                    }
                }
            }

            s.Free();
        }

        /// <summary>
        /// Maps the four Bayer layouts one-to-one onto the native pattern values, and any other
        /// filter throws ArgumentOutOfRangeException.
        /// </summary>
        private static tBayerPattern GetBayerPixelFormat(this VideoColorFilterEnum videoColorFilterEnum)
        {
            switch (videoColorFilterEnum)
            {
                case VideoColorFilterEnum.Bayer_BGGR:
                    return tBayerPattern.eBayerBGGR;
                case VideoColorFilterEnum.Bayer_GBRG:
                    return tBayerPattern.eBayerGBRG;
                case VideoColorFilterEnum.Bayer_GRBG:
                    return tBayerPattern.eBayerGRBG;
                case VideoColorFilterEnum.Bayer_RGGB:
                    return tBayerPattern.eBayerRGGB;
                default:
                    throw new ArgumentOutOfRangeException("Can not convert " + videoColorFilterEnum + " to dc1394color_filter_t");
            }
        }
    }
}
