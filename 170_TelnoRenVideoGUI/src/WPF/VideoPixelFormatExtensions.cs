using System;
using System.Windows.Media;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.GUI.WPF
{
	/// <summary>
	/// Maps video pixel formats onto the WPF pixel formats the bitmaps are created with.
	/// </summary>
	public static class VideoPixelFormatExtensions
	{
		/// <summary>
		/// Throws for a format that WPF bitmaps cannot show directly (Bayer, YUV, codecs).
		/// </summary>
		public static PixelFormat GetMediaPixelFormat(this VideoPixelFormat videoPixelFormat)
		{
			switch (videoPixelFormat.PixelFormat)
			{
				case VideoPixelFormatEnum.RGB24: return PixelFormats.Rgb24;
				case VideoPixelFormatEnum.BGR24: return PixelFormats.Bgr24;
				case VideoPixelFormatEnum.BGRA32: return PixelFormats.Bgra32;
				case VideoPixelFormatEnum.Gray8: return PixelFormats.Gray8;
				case VideoPixelFormatEnum.Gray16LE: return PixelFormats.Gray16;
				case VideoPixelFormatEnum.BGR16_555: return PixelFormats.Bgr555;
				case VideoPixelFormatEnum.BGR16_565: return PixelFormats.Bgr565;
			}
			throw new ArgumentOutOfRangeException("videoPixelFormat", "VideoPixelFormat.GetMediaPixelFormat: not supported pixel format: " + videoPixelFormat);
		}
	}
}
