/*
 * Converts an 8-bit BGGR Bayer frame into a 24-bit RGB frame using the native dc1394 debayer
 * routine. BayerToRgb24 first checks both pixel formats, the source buffer pointer and that both
 * frames share the same flip. It then describes each frame's buffer as a dc1394video_frame_t and
 * passes both to dc1394_debayer_frames. Any failure is rethrown as a VideoException that wraps the
 * cause. GetBayerPixelFormat maps the source frame's color filter to the native filter value.
 */
using System;
using MelraLin.Video.Common;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Utilities.Interop;
using TelnoRen.Services.Logging;
using dc1394color_filter_t=TelnoRen.Video.Utilities.Interop.BayerFilter.dc1394color_filter_t;

namespace TelnoRen.Video.Utilities
{
	public static class BayerFilter
	{
		public static void BayerToRgb24(IVideoFrame srcSample, IVideoFrame dstSample, Interop.BayerFilter.dc1394bayer_method_t method)
		{
			try
			{
				if (srcSample.MediaType.PixelFormat != VideoPixelFormat.Bayer8_BGGR)
					throw new ArgumentException("can not convert from " + srcSample.MediaType.PixelFormat);

				if (dstSample.MediaType.PixelFormat != VideoPixelFormat.Rgb24)
					throw new ArgumentException("can not convert to " + dstSample.MediaType.PixelFormat);

				if(srcSample.BufferPtr == IntPtr.Zero)
					throw new ArgumentException("srcSample bufferptr is null!");

				// Both native structs are built with a positive stride, so a flipped frame cannot
				// be paired with an unflipped one.
				if (srcSample.MediaType.IsFlipped != dstSample.MediaType.IsFlipped)
					throw new ArgumentException("can not convert between samples of different stride sign (flipped or not)");

				// The stride equals the width, meaning one byte per pixel with no row padding; for
				// example, a 640x480 frame gets a stride of 640. image_bytes uses BufferUsedSize
				// when it is positive and falls back to BufferSize otherwise.
				var src = new Interop.BayerFilter.dc1394video_frame_t
							  {
								  allocated_image_bytes = srcSample.BufferSize,
								  color_coding = Interop.BayerFilter.dc1394color_coding_t.DC1394_COLOR_CODING_RAW8,
								  color_filter = srcSample.MediaType.PixelFormat.VideoColorFilter.GetBayerPixelFormat(),
								  data_depth = (uint)srcSample.MediaType.PixelFormat.BitsPerPixel,
								  data_in_padding = Interop.BayerFilter.dc1394bool_t.DC1394_FALSE,
								  image = srcSample.BufferPtr,
								  image_bytes = srcSample.BufferUsedSize > 0 ? (uint)srcSample.BufferUsedSize : (uint)srcSample.BufferSize,
								  size = new[] { (uint)srcSample.MediaType.Width, (uint)srcSample.MediaType.Height },
								  stride = (uint)srcSample.MediaType.Width,
								  total_bytes = srcSample.BufferSize
							  };

				// color_filter is left at its default of 0, which is DC1394_COLOR_FILTER_NONE, and
				// the stride is set to 0.
				var dst = new Interop.BayerFilter.dc1394video_frame_t
							  {
								  allocated_image_bytes = dstSample.BufferSize,
								  color_coding = Interop.BayerFilter.dc1394color_coding_t.DC1394_COLOR_CODING_RGB8,
								  data_depth = (uint)dstSample.MediaType.PixelFormat.BitsPerPixel,
								  data_in_padding = Interop.BayerFilter.dc1394bool_t.DC1394_FALSE,
								  image = dstSample.BufferPtr,
								  image_bytes = (uint)dstSample.BufferSize,
								  size = new[] { (uint)dstSample.MediaType.Width, (uint)dstSample.MediaType.Height },
								  stride = 0,
								  total_bytes = dstSample.BufferSize
							  };

				var result = Interop.BayerFilter.dc1394_debayer_frames(ref src, ref dst, method);

				// Any non-success error code becomes the exception message, and the catch below
				// wraps that exception.
				if (result != Interop.BayerFilter.dc1394error_t.DC1394_SUCCESS)
					throw new Exception(result.ToString());
			}
			catch(Exception exception)
			{
				// Every exception raised in the try block is wrapped here, including the argument
				// checks and the failed filter mapping.
				throw new VideoException(string.Format("Failed to convert from {0} to {1}", srcSample.MediaType.PixelFormat, dstSample.MediaType.PixelFormat), exception);
			}
		}

		/// <summary>
		/// Throws for any value other than the five handled cases.
		/// </summary>
		private static dc1394color_filter_t GetBayerPixelFormat(this VideoColorFilterEnum videoColorFilterEnum)
		{
			switch (videoColorFilterEnum)
			{
				case VideoColorFilterEnum.None: return dc1394color_filter_t.DC1394_COLOR_FILTER_NONE;
				case VideoColorFilterEnum.Bayer_BGGR: return dc1394color_filter_t.DC1394_COLOR_FILTER_BGGR;
				case VideoColorFilterEnum.Bayer_GBRG: return dc1394color_filter_t.DC1394_COLOR_FILTER_GBRG;
				case VideoColorFilterEnum.Bayer_GRBG: return dc1394color_filter_t.DC1394_COLOR_FILTER_GRBG;
				case VideoColorFilterEnum.Bayer_RGGB: return dc1394color_filter_t.DC1394_COLOR_FILTER_RGGB;
			}
			throw new ArgumentOutOfRangeException("Can not convert " + videoColorFilterEnum + " to dc1394color_filter_t");
		}
	}
}
