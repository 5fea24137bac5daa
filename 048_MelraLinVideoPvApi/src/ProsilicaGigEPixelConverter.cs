/*
 * Demosaics an 8-bit Bayer source frame into an RGB or BGR destination frame using the Prosilica
 * native ColorInterpolate routine. The method loads the native library, derives a row padding
 * value and per-channel output pointers from the destination format, describes the source buffer
 * as a native tFrame, and calls the native routine while holding locks on both images.
 */
using System;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.PvApi.Interop;
using MelraLin.Win32;
using static MelraLin.Video.PvApi.Interop.Pv;

namespace MelraLin.Video.PvApi
{
    /// <summary>
    /// Класс, предназначенный для перевода пиксельных форматов в/из GigE Prosilica для VideoFrame в VideoFrame. В отличие от VideoFrame GigE определяет свои пиксельные форматы и зачастую не совместив с .NET/Windows.
    /// </summary>
    public static class ProsilicaGigEPixelConverter
    {
        /// <summary>
        /// Преобразование Bayer 8 бит формата в RGB 24 бита с фиксированным паттерном. Паттерн определяется по формату пикселя srcFrame.
        /// </summary>
        /// <param name="srcFrame">Source Bayer 8-bit image frame. The start pattern is defined by srcFrame.PixelFormat.</param>
        /// <param name="dstFrame">Destination RGB image frame with pixel format VideoPixelFormatEnum.</param>
        /// <exception cref="NativeLibLoaderException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static unsafe void ProsilicaColorInterpolateBayer8(IVideoFrame srcFrame, IVideoFrame dstFrame)
        {
            // The native library must be loaded before any Pv call. If loading fails, the loader's
            // error value is wrapped in the thrown exception.
            if (!ProsilicaGigENativeLibLoader.Initialize()) throw new NativeLibLoaderException(ProsilicaGigENativeLibLoader.Error.Value);

            uint pitch;

            // Only the first destination buffer is used. A null first entry is rejected before any
            // pointer is taken.
            if ((dstFrame.Image.Buffers[0] is not { } dstFrameImageBuffer)) throw new ArgumentException("dstFrame.Image must have >0 buffers");

            var srcFrameWidthSize = srcFrame.MediaType.Size.Width;
            {
                // Row length is width × 3 channels × 8; for example, a width of 5 gives 120.
                var length = (uint)(srcFrameWidthSize * 3 * 8);
                // This is the padding from length up to the next multiple of 4. For 120, (123 &
                // ~3) = 120, so pitch is 0; for a length of 121 it would be 3.
                pitch = ((length + 3) & ~(uint)3) - length;
            }

            var rgbBufferPtr = dstFrameImageBuffer.Handle.DangerousGetHandle();
            nint bluePtr;
            nint greenPtr;
            nint redPtr;

            uint step;

            var rgbPixelFormat = dstFrame.MediaType.VideoFormat.PixelFormat;
            // The three channel pointers are the first three byte offsets of the destination
            // buffer. The format decides which offset receives red and which receives blue, and it
            // also picks the step passed to the native call: 2 for 24-bit formats and 3 for 48-
            // and 64-bit formats.
            switch (rgbPixelFormat)
            {
                // In this case blue sits at offset 0 and red at offset 2.
                case VideoPixelFormatEnum.Rgb24:
                    bluePtr = (nint)(void*)rgbBufferPtr;
                    greenPtr = (nint)(void*)(rgbBufferPtr + 1);
                    redPtr = (nint)(void*)(rgbBufferPtr + 2);
                    step = 2;
                    break;
                case VideoPixelFormatEnum.Bgr24:
                    redPtr = (nint)(void*)rgbBufferPtr;
                    greenPtr = (nint)(void*)(rgbBufferPtr + 1);
                    bluePtr = (nint)(void*)(rgbBufferPtr + 2);
                    step = 2;
                    break;
                case VideoPixelFormatEnum.Rgb48:
                case VideoPixelFormatEnum.Rgb64:
                    bluePtr = (nint)(void*)rgbBufferPtr;
                    greenPtr = (nint)(void*)(rgbBufferPtr + 1);
                    redPtr = (nint)(void*)(rgbBufferPtr + 2);
                    step = 3;
                    break;
                case VideoPixelFormatEnum.Bgr48:
                case VideoPixelFormatEnum.Bgr64:
                    redPtr = (nint)(void*)rgbBufferPtr;
                    greenPtr = (nint)(void*)(rgbBufferPtr + 1);
                    bluePtr = (nint)(void*)(rgbBufferPtr + 2);
                    step = 3;
                    break;
                default:
                    // Any other destination format is rejected before the source is examined.
                    throw new ArgumentOutOfRangeException("PixelFormat", "Can not convert to this pixel format");
            }

            if ((srcFrame.Image.Buffers[0] is not { } srcImageBuffer)) throw new ArgumentException("srcFrame.Image must have >0 buffers");

            // We assume srcML is Bayer 8bit pixel format
            var src = new tFrame
            {
                ImageBuffer = srcImageBuffer.Handle.DangerousGetHandle(),
                ImageSize = (uint)srcImageBuffer.Size,
                BitDepth = 24,
                Width = (uint)srcFrame.MediaType.Size.Width,
                Height = (uint)srcFrame.MediaType.Size.Height,
                Format = tImageFormat.eFmtBayer8,
                BayerPattern = ProsilicaGigEPixelFormatHelper.GetProsilicaBayerPixelFormat(srcFrame.MediaType.VideoFormat.PixelFormat),
            };

            // An invalid source handle ends the call quietly and leaves the destination untouched.
            if (srcImageBuffer.Handle.IsInvalid) return;
            // The source image is locked first, then the destination, so neither can be disposed
            // while native code uses its buffer. A disposed image makes the method return without
            // converting.
            lock (srcFrame.Image)
            {
                if (srcFrame.Image.IsDisposed) return;
                lock (dstFrame.Image)
                {
                    if (dstFrame.Image.IsDisposed) return;
                    // HandleRef keeps the destination buffer object reachable during the native
                    // call, while each pointer addresses one colour channel.
                    ColorInterpolate(src, new System.Runtime.InteropServices.HandleRef(dstFrameImageBuffer, redPtr), new System.Runtime.InteropServices.HandleRef(dstFrameImageBuffer, greenPtr), new System.Runtime.InteropServices.HandleRef(dstFrameImageBuffer, bluePtr), step, pitch);
                }
            }
        }
    }
}
