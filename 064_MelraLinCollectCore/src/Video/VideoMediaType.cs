/*
 * Describes a video stream's format, stored size, aspect ratios and flip state, with one shared
 * cache instance.
 */
using System;
using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core.Video;

public sealed partial record VideoMediaType {
	public static VideoMediaTypeCache Cache = new VideoMediaTypeCache();

	public VideoFormat VideoFormat { get; private set; }
	public Size Size { get; private set; }
	/// <summary>
	/// Scales the stored width by the pixel aspect ratio and truncates it, keeping the height; for
	/// example, 720x480 with a ratio of 32/27 gives 853x480.
	/// </summary>
	public Size DisplaySize => new Size((int)(Size.Width * (double)PixelAR), Size.Height);
	public Rational StorageAR { get; private set; }
	public Rational DisplayAR { get; private set; }

	[Obsolete]
	public Rational SampleAR {
		get => PixelAR;
		private set => PixelAR = value;
	}

	public bool IsFlipped { get; private set; }

	public override string ToString() {
		return $"MediaType(Format {VideoFormat}, Resolution {Size.Width}x{Size.Height}, StorageAR {StorageAR.Numerator}/{StorageAR.Denominator}, DisplayAR {DisplayAR.Numerator}/{DisplayAR.Denominator})";
	}

	public override int GetHashCode() {
		return HashCode.Combine(VideoFormat, Size, StorageAR, DisplayAR, IsFlipped);
	}
}
