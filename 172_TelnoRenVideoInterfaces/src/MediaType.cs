/*
 * Describes a video frame format: its pixel format, size, orientation, and its pixel and image
 * aspect ratios. The image ratio is reduced from width and height at construction. Derived types
 * start from the protected constructor and set values through protected setters. The double-valued
 * ratios are recomputed on each read.
 */
using System;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Video.Interfaces
{
	public class MediaType
	{
		public MediaType(VideoPixelFormat pixelFormat, bool flipped, int width, int height, int pixelArX = 1, int pixelArY = 1)
		{
			PixelFormat = pixelFormat;
			Width = width;
			Height = height;
			PixelAspectRatioX = pixelArX;
			PixelAspectRatioY = pixelArY;
			IsFlipped = flipped;

			// Divides both sides by their GCD, so 1920x1080 with a GCD of 120 gives 16x9; a zero
			// GCD leaves both ratio fields at 0.
			var gcd = MathUtils.GCD(Width, Height);
			if (gcd != 0)
			{
				ImageAspectRatioX = Width / gcd;
				ImageAspectRatioY = Height / gcd;
			}
		}

		protected MediaType()
		{
		}

		public VideoPixelFormat PixelFormat { get; protected set; }
		public int Width { get; protected set; }
		public int Height { get; protected set; }
		public int ImageAspectRatioX { get; protected set; }
		public int ImageAspectRatioY { get; protected set; }
		public int PixelAspectRatioX { get; protected set; }
		public int PixelAspectRatioY { get; protected set; }
		public double PixelAspectRatio
		{
			get { return ((double)PixelAspectRatioX / (double)PixelAspectRatioY); }
		}
		public double ImageAspectRatio
		{
			get { return ((double)Width / (double)Height); }
		}
		public double AspectRatioCorrectFactorX
		{
			get
			{
				// Non-square pixels scale the width by pixel ratio over image ratio, so 720x480 at
				// 10:11 gives 0.909 / 1.5 ≈ 0.606; otherwise the factor is 1.
				if (Math.Abs(PixelAspectRatio - 1.0) > 0.0001)
					return PixelAspectRatio / ImageAspectRatio;
				else
					return 1.0;
			}
		}
		public double AspectRatioCorrectFactorY
		{
			get
			{
				return 1.0;
			}
		}
		public virtual bool IsFlipped { get;  set; }

		public override string ToString()
		{
			return String.Format("MediaType(Format {0}, Resolution {1}x{2}, Image AR {3}x{4}, Pixel AR {5}x{6})", PixelFormat, Width, Height, ImageAspectRatioX, ImageAspectRatioY, PixelAspectRatioX, PixelAspectRatioY);
		}

		public virtual MediaType DeepCopy()
		{
			return new MediaType(PixelFormat.DeepCopy(), IsFlipped, Width, Height, PixelAspectRatioX, PixelAspectRatioY);
		}
	}
}
