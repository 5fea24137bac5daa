/*
 * Maps five DXGI formats to their ImagePixelFormatEnum values. Any other format, for example
 * R32_Float, throws ArgumentOutOfRangeException with the format as the actual value.
 */
using MelraLin.Video.Core;
using System;
using Format = SharpDX.DXGI.Format;

namespace MelraLin.Video.Filtering
{
	public static class ImagePixelFormatExtensions
	{

		public static ImagePixelFormatEnum GetImagePixelFormat(this Format format) => format switch
		{
			Format.B8G8R8A8_UNorm => ImagePixelFormatEnum.BGRA32,
			Format.B8G8R8X8_UNorm => ImagePixelFormatEnum.BGRX32,
			Format.R8G8B8A8_UNorm => ImagePixelFormatEnum.RGBA32,
			Format.NV12 => ImagePixelFormatEnum.NV12,
			Format.YUY2 => ImagePixelFormatEnum.YUY2,
			_ => throw new ArgumentOutOfRangeException(nameof(format), format, null)
		};
	}
}
