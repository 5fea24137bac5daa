using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

/// <summary>
/// Construction of a media type: the storage aspect ratio is the reduced width:height of the
/// surface, the display aspect ratio that ratio scaled by the pixel aspect ratio.
/// </summary>
public sealed partial record ImageMediaType
{
    /// <summary>
    /// Pixel aspect ratio; an unset (0/0) or zero ratio is taken as square pixels (1/1).
    /// </summary>
    public Rational PixelAR { get; private set; }

    public ImageMediaType(ImageFormat imageFormat, Size size, bool isFlipped = false, Rational pixelAspect = default)
    {
        ImageFormat = imageFormat;
        Size = size;
        IsFlipped = isFlipped;
        PixelAR = pixelAspect.Numerator <= 0 || pixelAspect.Denominator <= 0 ? Rational.One : pixelAspect;
        StorageAR = Reduce(size.Width, size.Height);
        DisplayAR = Reduce((long)size.Width * PixelAR.Numerator, (long)size.Height * PixelAR.Denominator);
    }

    private static Rational Reduce(long numerator, long denominator)
    {
        if (numerator <= 0 || denominator <= 0) return new Rational(numerator, denominator);
        long a = numerator, b = denominator;
        while (b != 0) (a, b) = (b, a % b);
        return new Rational(numerator / a, denominator / a);
    }
}
