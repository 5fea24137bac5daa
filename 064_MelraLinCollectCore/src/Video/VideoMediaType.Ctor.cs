using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Construction of a media type: the storage aspect ratio is the reduced width:height of the
/// surface, the display aspect ratio that ratio scaled by the pixel aspect ratio.
/// </summary>
public sealed partial record VideoMediaType {
	/// <summary>
	/// Pixel aspect ratio; an unset (0/0) or zero ratio is taken as square pixels (1/1).
	/// </summary>
	public Rational PixelAR { get; private set; }

	public VideoMediaType(VideoFormat videoFormat, bool isFlipped, Size size, Rational pixelAR) {
		VideoFormat = videoFormat;
		IsFlipped = isFlipped;
		Size = size;
		PixelAR = pixelAR.Numerator <= 0 || pixelAR.Denominator <= 0 ? Rational.One : pixelAR;
		StorageAR = Reduce(size.Width, size.Height);
		DisplayAR = Reduce((long)size.Width * PixelAR.Numerator, (long)size.Height * PixelAR.Denominator);
	}

	private static Rational Reduce(long numerator, long denominator) {
		if (numerator <= 0 || denominator <= 0) return new Rational(numerator, denominator);
		long a = numerator, b = denominator;
		while (b != 0) (a, b) = (b, a % b);
		return new Rational(numerator / a, denominator / a);
	}
}
