/*
 * Sorts pixel formats into RGB or YUV and, for YUV, picks a color standard from the frame size.
 * IsRgb caches its answer for each enum value.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.NetFx.Extensions;
using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core.Video;

public static class VideoFormatExtensions {
	/// <summary>
	/// Memoized wrapper, so the name scan runs once for each value even when several threads call
	/// it.
	/// </summary>
	public static readonly Func<VideoPixelFormatEnum, bool> IsRgb = IsRgbInternal.ThreadsafeMemoize();

	private static Func<VideoPixelFormatEnum, bool> IsRgbInternal => pixelFormat => {
		// D3D11Texture counts as RGB; other values count as RGB only if their enum name contains
		// RGB or BGR, ignoring case.
		if (pixelFormat == VideoPixelFormatEnum.D3D11Texture) return true;
		string value = pixelFormat.ToString().ToUpperInvariant();
		return value.Contains("RGB") || value.Contains("BGR");
	};

	public static ColorSpace GuessColorSpace(this VideoPixelFormatEnum pixelFormat) {
		if (IsRgb(pixelFormat)) return ColorSpace.Rgb;
		return ColorSpace.Yuv;
	}

	public static ColorSpace GuessColorSpace(this VideoPixelFormatEnum pixelFormat, Size size) {
		if (IsRgb(pixelFormat)) return ColorSpace.Rgb;
		// Any width above 1024 or height of 600 or more gives Yuv709 (HD), e.g. 1280x720; smaller sizes Yuv601 (SD).
		if (size.Width > 1024 || size.Height >= 600) return ColorSpace.Yuv709;
		if (size.Width <= 1024 || size.Height < 600) return ColorSpace.Yuv601;
		return ColorSpace.Yuv;
	}
}
