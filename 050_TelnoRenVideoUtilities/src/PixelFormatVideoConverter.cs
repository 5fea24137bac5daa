/*
 * Converts a video frame's pixel format with libswscale, keeping its width and height.
 * Bayer-filtered 8- or 16-bit sources are first demosaiced into a reused RGB24 buffer, and that
 * buffer is then passed to swscale. One lock guards the cached swscale context, the intermediate
 * buffer and the disposed flag, so Convert and Dispose never overlap. Outputs are limited to four
 * packed RGB formats. Sources must map to a swscale format or be a Bayer format with a color
 * filter set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.FFmpeg.Interop.avutil;
using TelnoRen.Video.FFmpeg.Interop.swscale;
using TelnoRen.Video.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Video.Utilities.Interop;
using libswscale = TelnoRen.Video.FFmpeg.Interop.swscale.libswscale;

namespace TelnoRen.Video.Utilities
{
    public class PixelFormatVideoConverter : IDisposable
    {
        /// <summary>
        /// The flag only picks the demosaicing method, high-quality linear or edge-sense, so it has
        /// an effect only for Bayer sources.
        /// </summary>
        public unsafe void Convert(IVideoFrame sourceSample, IVideoFrame dstSample, bool highQuality = true)
        {
            var filterMethod = highQuality
                                   ? Interop.BayerFilter.dc1394bayer_method_t.DC1394_BAYER_METHOD_HQLINEAR
                                   : Interop.BayerFilter.dc1394bayer_method_t.DC1394_BAYER_METHOD_EDGESENSE;
            Convert(sourceSample, dstSample, filterMethod);
        }

        public unsafe void Convert(IVideoFrame srcSample, IVideoFrame dstSample,
                                   Interop.BayerFilter.dc1394bayer_method_t filterMethod =
                                       Interop.BayerFilter.dc1394bayer_method_t.DC1394_BAYER_METHOD_HQLINEAR)
        {
            // Logging runs before the disable check, so frames are still logged when conversion is
            // switched off.
            if (SettingsModel.Instance.Debug.EnableDetailPixelFormatVideoConverterLogging)
            {
                Log.Video.InfoFormat("PixelFormatVideoConverter.Convert: from {0} to {1}", srcSample,
                                                dstSample);
            }

            // When conversion is disabled the method returns before any checks, and dstSample
            // keeps whatever it held before.
            if (SettingsModel.Instance.Debug.DisablePixelFormatVideoConverter) return;
            lock (_lock)
            {
                // The check sits inside the lock so a concurrent Dispose cannot free the context
                // or buffer between this test and their use below.
                if (_disposed) throw new ObjectDisposedException("PixelFormatVideoConverter has been disposed");

                // Only the destination is checked here; an unsupported source format is caught
                // later, when GetSwScaleFormat throws ArgumentOutOfRangeException.
                if (!_legalOutputFormats.Contains(dstSample.MediaType.PixelFormat.PixelFormat))
                    throw new Exception(string.Format("Can not convert to this pixel format ({0})",
                                                      dstSample.MediaType.PixelFormat));

                // Output has the source's dimensions with the destination's bytes per pixel. For
                // example, 640x480 into a 24-bit format needs 640 * 3 * 480 = 921,600 bytes.
                int originalSize = (int)(srcSample.MediaType.Width
                    * (dstSample.MediaType.PixelFormat.BitsPerPixel >> 3)
                    * srcSample.MediaType.Height);

                // BufferSize is widened through ulong to long, so a large unsigned size can never
                // compare as negative.
                if ((long)((ulong)dstSample.BufferSize) < originalSize) throw new Exception("Destionation buffer not large enough");

                // if the Source format is a Bayer filter
                // First decompress to RGB24
                if (srcSample.MediaType.PixelFormat.VideoColorFilter != VideoColorFilterEnum.None &&
                    (srcSample.MediaType.PixelFormat.PixelFormat == VideoPixelFormatEnum.Bayer16 ||
                     srcSample.MediaType.PixelFormat.PixelFormat == VideoPixelFormatEnum.Bayer8))
                {
                    // Same arithmetic with 3 bytes per pixel, so a 640x480 frame gives 921,600
                    // bytes.
                    int RGB24Size = (int)(srcSample.MediaType.Width
                        * (VideoPixelFormat.Rgb24.BitsPerPixel >> 3)
                        * srcSample.MediaType.Height);

                    // The buffer survives between calls and is only reallocated when the frame
                    // size changes. ReAllocHGlobal may move the block, so both pointer and size
                    // are reassigned together.
                    if (_convertImageBuffer == IntPtr.Zero)
                    {
                        _convertImageBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(RGB24Size);
                        _convertImageBufferSize = RGB24Size;
                    }
                    else if (_convertImageBufferSize != RGB24Size)
                    {
                        _convertImageBuffer = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(_convertImageBuffer, new IntPtr((long)RGB24Size));
                        _convertImageBufferSize = RGB24Size;
                    }

                    // The intermediate frame copies the source's flip flag, size and pixel aspect
                    // ratio so that only the pixel format differs when swscale reads it.
                    MediaSample convertSample = new MediaSample
                                                    {
                                                        BufferPtr = _convertImageBuffer,
                                                        BufferSize = (uint)_convertImageBufferSize,
                                                        MediaType =
                                                            new MediaType(VideoPixelFormat.Rgb24,
                                                                          srcSample.MediaType.IsFlipped,
                                                                          srcSample.MediaType.Width,
                                                                          srcSample.MediaType.Height,
                                                                          srcSample.MediaType.PixelAspectRatioX,
                                                                          srcSample.MediaType.PixelAspectRatioY)
                                                    };

                    // Decompress from bayer to packed 24-Bit RGB
                    BayerFilter.BayerToRgb24(srcSample, convertSample, filterMethod);

                    // and compress with swscale to the desired format
                    SwScaleConvert(convertSample, dstSample);
                }
                else
                {
                    // Use swscale to convert to the desired format.
                    SwScaleConvert(srcSample, dstSample);
                }
            }
        }

        /// <summary>
        /// sws_getCachedContext returns the existing context when every parameter matches and
        /// otherwise replaces it. The result is stored back into the field so Dispose frees the
        /// current one.
        /// </summary>
        private unsafe void SwScaleConvert(IVideoFrame srcFrame, IVideoFrame destFrame)
        {
            var srcStride = srcFrame.Stride;
            var destStride = destFrame.Stride;

            _swScaleContext = libswscale.sws_getCachedContext(_swScaleContext,
                                                              srcFrame.MediaType.Width,
                                                              srcFrame.MediaType.Height,
                                                              GetSwScaleFormat(
                                                                  srcFrame.MediaType.PixelFormat.PixelFormat),
                                                              srcFrame.MediaType.Width,
                                                              srcFrame.MediaType.Height,
                                                              GetSwScaleFormat(
                                                                  destFrame.MediaType.PixelFormat.PixelFormat),
                                                              1,
                                                              null,
                                                              null,
                                                              null);

            libswscale.SwsContext* swsContext = _swScaleContext;
            // swscale takes up to four plane pointers and strides; every entry is filled with the
            // frame's base pointer and stride.
            var srcSlice = new[] { srcFrame.Scan0, srcFrame.Scan0, srcFrame.Scan0, srcFrame.Scan0};
            var srcStrides = new[] { srcStride, srcStride, srcStride, srcStride };
            // The whole image is passed as one slice starting at row 0.
            int srcSliceY = 0;
            int srcSliceH = srcFrame.MediaType.Height;
            var dst = new[] { destFrame.Scan0, destFrame.Scan0, destFrame.Scan0, destFrame.Scan0 };
            var dstStride = new[] {destStride, destStride, destStride, destStride};

            libswscale.sws_scale(
                swsContext,
                srcSlice,
                srcStrides,
                srcSliceY,
                srcSliceH,
                dst,
                dstStride);
        }

        /// <summary>
        /// Maps the program's pixel formats to libavutil formats. The names do not always match:
        /// Rgb32 maps to BGRA, Abgr to RGBA, and Rgb555/Rgb565 to little-endian BGR. Any unlisted
        /// format, including the Bayer formats, throws ArgumentOutOfRangeException.
        /// </summary>
        private libavutil.PixelFormat GetSwScaleFormat(VideoPixelFormatEnum pixelFormat)
        {
            switch (pixelFormat)
            {
                case VideoPixelFormatEnum.Gray8:
                    return libavutil.PixelFormat.PIX_FMT_GRAY8;
                case VideoPixelFormatEnum.Gray16:
                    return libavutil.PixelFormat.PIX_FMT_GRAY16LE;
                case VideoPixelFormatEnum.Rgb24:
                    return libavutil.PixelFormat.PIX_FMT_RGB24;
                case VideoPixelFormatEnum.Bgr24:
                    return libavutil.PixelFormat.PIX_FMT_BGR24;
                case VideoPixelFormatEnum.Abgr:
                    return libavutil.PixelFormat.PIX_FMT_RGBA;
                case VideoPixelFormatEnum.Rgb32:
                    return libavutil.PixelFormat.PIX_FMT_BGRA;
                case VideoPixelFormatEnum.Argb:
                    return libavutil.PixelFormat.PIX_FMT_ARGB;
                case VideoPixelFormatEnum.Rgb555:
                    return libavutil.PixelFormat.PIX_FMT_BGR555LE;
                case VideoPixelFormatEnum.Rgb565:
                    return libavutil.PixelFormat.PIX_FMT_BGR565LE;
                case VideoPixelFormatEnum.I411:
                    return libavutil.PixelFormat.PIX_FMT_YUV411P;
                case VideoPixelFormatEnum.I422:
                    return libavutil.PixelFormat.PIX_FMT_YUV422P;
                case VideoPixelFormatEnum.I444:
                    return libavutil.PixelFormat.PIX_FMT_YUV444P;
                case VideoPixelFormatEnum.Uyvy:
                    return libavutil.PixelFormat.PIX_FMT_UYVY422;
                default:
                    throw new ArgumentOutOfRangeException("pixelFormat");
            }
        }

        /// <summary>
        /// Destination formats accepted by Convert; anything else throws before any buffer is
        /// touched.
        /// </summary>
        private readonly List<VideoPixelFormatEnum> _legalOutputFormats = new List<VideoPixelFormatEnum>()
                                                                              {
                                                                                  VideoPixelFormatEnum.Bgr24,
                                                                                  VideoPixelFormatEnum.Rgb24,
                                                                                  VideoPixelFormatEnum.Abgr,
                                                                                  VideoPixelFormatEnum.Rgb32
                                                                              };

        private readonly List<VideoPixelFormat> _legalInputFormats = new List<VideoPixelFormat>()
                                                                         {
                                                                             VideoPixelFormat.Gray8,
                                                                             VideoPixelFormat.Gray16LE,
                                                                             VideoPixelFormat.Bayer8_BGGR,
                                                                             VideoPixelFormat.Bayer8_GBRG,
                                                                             VideoPixelFormat.Bayer8_GRBG,
                                                                             VideoPixelFormat.Bayer8_RGGB,
                                                                             VideoPixelFormat.Bayer16_BGGR,
                                                                             VideoPixelFormat.Bayer16_GBRG,
                                                                             VideoPixelFormat.Bayer16_GRBG,
                                                                             VideoPixelFormat.Bayer16_RGGB
                                                                         };

        private readonly object _lock = new object();
        /// <summary>
        /// Held across calls so sws_getCachedContext can reuse it; freed and set to null in
        /// Dispose.
        /// </summary>
        private unsafe libswscale.SwsContext* _swScaleContext = null;

        /// <summary>
        /// Stays IntPtr.Zero until the first Bayer conversion. The tracked size decides whether the
        /// next Bayer frame can reuse the block.
        /// </summary>
        private IntPtr _convertImageBuffer;
        private int _convertImageBufferSize = 0;

        private bool _disposed = false;

        /// <summary>
        /// Takes the same lock as Convert, so it waits for a running conversion to finish. A second
        /// call finds a null context and frees IntPtr.Zero, which does nothing. Any later Convert
        /// throws ObjectDisposedException.
        /// </summary>
        public unsafe void Dispose()
        {
            lock (_lock)
            {
                if (_swScaleContext != null)
                {
                    libswscale.sws_freeContext(_swScaleContext);
                    _swScaleContext = null;
                }

                System.Runtime.InteropServices.Marshal.FreeHGlobal(_convertImageBuffer);
                _convertImageBuffer = IntPtr.Zero;
                _convertImageBufferSize = 0;

                _disposed = true;
            }
        }
    }
}
