/*
 * Pairs a pixel format with a color range and color space, compared by value as a record struct.
 * The three-argument constructor takes all parts as given. The obsolete overloads fill any part
 * the caller leaves out by calling GuessColorRange or GuessColorSpace on the pixel format, and the
 * size-taking overloads pass the frame size on to GuessColorSpace. IsDefault works by equality
 * against the Unspecified value.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using static MelraLin.Video.Core.VideoPixelFormatExtensions;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Video format descibes the format of frame data. This doesn't intend to be a broad interchange format - its actual frame formats, that directly map to rendering pipelines. This excludes things like interlaced formats, compressed formats, etc., which are handled by other types
/// </summary>
public readonly record struct VideoFormat {
	/// <summary>
	/// Unknown pixel format with default range and space; IsDefault compares against this value, so
	/// all three fields must match it.
	/// </summary>
	public static VideoFormat Unspecified = new VideoFormat(VideoPixelFormatEnum.Unknown, default(ColorRange), default(ColorSpace));

	private readonly ColorRange colorRange;
	private readonly ColorSpace colorSpace;
	private readonly VideoPixelFormatEnum pixelFormat;

	/// <summary>
	/// Both range and space come from the pixel format alone, with no size information.
	/// </summary>
	[Obsolete("This constructor should be avoided as it tries to guess color range and color space, which can be inaccurate")]
	public VideoFormat(VideoPixelFormatEnum pixelFormat) {
		this.pixelFormat = pixelFormat;
		colorRange = pixelFormat.GuessColorRange();
		colorSpace = pixelFormat.GuessColorSpace();
	}

	public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorRange colorRange, ColorSpace colorSpace) {
		this.pixelFormat = pixelFormat;
		this.colorRange = colorRange;
		this.colorSpace = colorSpace;
	}

	[Obsolete("This constructor should be avoided as it tries to guess color range, which can be inaccurate")]
	public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorSpace colorSpace) {
		// Sets every field to its default first so the struct is fully assigned before the
		// individual fields are written.
		this = default(VideoFormat);
		this.pixelFormat = pixelFormat;
		colorRange = pixelFormat.GuessColorRange();
		this.colorSpace = colorSpace;
	}

	[Obsolete("This constructor should be avoided as it tries to guess color range, which can be inaccurate")]
	public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorRange colorRange, Size size) {
		this = default(VideoFormat);
		this.pixelFormat = pixelFormat;
		this.colorRange = colorRange;
		colorSpace = pixelFormat.GuessColorSpace(size);
	}

	[Obsolete("This constructor should be avoided as it tries to guess color range and color space, which can be inaccurate")]
	public VideoFormat(VideoPixelFormatEnum pixelFormat, Size size) {
		this = default(VideoFormat);
		this.pixelFormat = pixelFormat;
		colorRange = pixelFormat.GuessColorRange();
		colorSpace = pixelFormat.GuessColorSpace(size);
	}

	[Obsolete("This constructor should be avoided as it tries to guess color range and color space, which can be inaccurate")]
	public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorRange? colorRange, ColorSpace? colorSpace, Size size) {
		this = default(VideoFormat);
		this.pixelFormat = pixelFormat;
		// Guessing happens only for a null argument; passing a range with a null space keeps the
		// given range and guesses the space from the pixel format and size.
		this.colorRange = colorRange ?? pixelFormat.GuessColorRange();
		this.colorSpace = colorSpace ?? pixelFormat.GuessColorSpace(size);
	}

	public ColorRange ColorRange => colorRange;
	public ColorSpace ColorSpace => colorSpace;

	/// <summary>
	/// Record struct equality checks all three fields, so an Unknown pixel format with a
	/// non-default range or space is not default.
	/// </summary>
	public bool IsDefault => Equals(Unspecified);

	public VideoPixelFormatEnum PixelFormat => pixelFormat;
}
