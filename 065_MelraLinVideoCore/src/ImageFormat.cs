/*
 * Holds an image's pixel format, color range and color space as one immutable value with value
 * equality, so it can be compared, hashed and used as a key. Constructors either take all three
 * values as given or derive a missing range or space from the pixel format, and in some overloads
 * also the image size, through the extension helpers. The deriving constructors are marked
 * obsolete. Equals, GetHashCode and both operators use the same three members, and ToString prints
 * them together with IsDefault.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using System;
using System.Collections.Generic;
using System.Text;
using MelraLin.Video.Core.Extensions;

namespace MelraLin.Video.Core;

public readonly struct ImageFormat : IEquatable<ImageFormat>
{
    // The struct is supposed to have no other state but the following three parameters
    public ImagePixelFormatEnum PixelFormat { get; init; }
    /// <summary>
    /// ColorRange and ColorSpace only return the private fields, so PixelFormat is the only member
    /// with an init accessor and the only one a with-expression can change.
    /// </summary>
    public ColorRange ColorRange => _colorRange;
    public ColorSpace ColorSpace => _colorSpace;

    // Fields for ColorRange and ColorSpace
    private readonly ColorRange _colorRange;
    private readonly ColorSpace _colorSpace;

    [Obsolete("This constructor should be avoided as it tries to guess color range and color space, which can be inaccurate")]
    public ImageFormat(ImagePixelFormatEnum pixelFormat)
    {
        PixelFormat = pixelFormat;
        // Both range and space are derived from the pixel format alone, with no size to help.
        _colorRange = ImagePixelFormatExtensions.GuessColorRange(pixelFormat);
        _colorSpace = VideoFormatExtensions.GuessColorSpace(pixelFormat);
    }

    /// <summary>
    /// The only constructor that keeps every value exactly as passed; Unspecified, ImageMediaType
    /// and ImageMediaTypeCache all build their formats through it.
    /// </summary>
    public ImageFormat(ImagePixelFormatEnum pixelFormat, ColorRange colorRange, ColorSpace colorSpace)
    {
        PixelFormat = pixelFormat;
        _colorRange = colorRange;
        _colorSpace = colorSpace;
    }

    [Obsolete("This constructor should be avoided as it tries to guess color range, which can be inaccurate")]
    public ImageFormat(ImagePixelFormatEnum pixelFormat, ColorSpace colorSpace)
    {
        // Zeroes every field first, so the whole struct is assigned before the individual
        // assignments below run.
        this = default(ImageFormat);
        PixelFormat = pixelFormat;
        _colorRange = ImagePixelFormatExtensions.GuessColorRange(pixelFormat);
        _colorSpace = colorSpace;
    }

    [Obsolete("This constructor should be avoided as it tries to guess color range, which can be inaccurate")]
    public ImageFormat(ImagePixelFormatEnum pixelFormat, ColorRange colorRange, Utils.Types.Size size)
    {
        this = default(ImageFormat);
        PixelFormat = pixelFormat;
        _colorRange = colorRange;
        // The color space guess here also receives the size, unlike the one-argument
        // GuessColorSpace call in the first constructor.
        _colorSpace = VideoFormatExtensions.GuessColorSpace(pixelFormat, size);
    }

    [Obsolete("This constructor should be avoided as it tries to guess color range and color space, which can be inaccurate")]
    public ImageFormat(ImagePixelFormatEnum pixelFormat, Utils.Types.Size size)
    {
        this = default(ImageFormat);
        PixelFormat = pixelFormat;
        _colorRange = ImagePixelFormatExtensions.GuessColorRange(pixelFormat);
        _colorSpace = VideoFormatExtensions.GuessColorSpace(pixelFormat, size);
    }

    [Obsolete("This constructor should be avoided as it tries to guess color range and color space, which can be inaccurate")]
    public ImageFormat(ImagePixelFormatEnum pixelFormat, ColorRange? colorRange, ColorSpace? colorSpace, Utils.Types.Size size)
    {
        this = default(ImageFormat);
        PixelFormat = pixelFormat;
        // Only a null argument is derived; a supplied value, even a default enum value, is kept as
        // passed.
        _colorRange = colorRange ?? ImagePixelFormatExtensions.GuessColorRange(pixelFormat);
        _colorSpace = colorSpace ?? VideoFormatExtensions.GuessColorSpace(pixelFormat, size);
    }

    /// <summary>
    /// Unknown pixel format with default range and space. IsDefault compares against this with full
    /// equality, so Unknown paired with any other range or space does not count as default.
    /// </summary>
    public static ImageFormat Unspecified = new(ImagePixelFormatEnum.Unknown, default(ColorRange), default(ColorSpace));

    public bool IsDefault => Equals(Unspecified);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ImageFormat");
        stringBuilder.Append(" { ");
        // PrintMembers always returns true, so the space before the closing brace is always added,
        // giving for example "ImageFormat { ColorRange = X, ColorSpace = Y, IsDefault = False,
        // PixelFormat = Z }".
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("ColorRange = ");
        builder.Append(this.ColorRange.ToString());
        builder.Append(", ColorSpace = ");
        builder.Append(this.ColorSpace.ToString());
        builder.Append(", IsDefault = ");
        builder.Append(this.IsDefault.ToString());
        builder.Append(", PixelFormat = ");
        builder.Append(this.PixelFormat.ToString());
        return true;
    }

    public static bool operator !=(ImageFormat left, ImageFormat right) => !(left == right);

    public static bool operator ==(ImageFormat left, ImageFormat right) => left.Equals(right);

    public override int GetHashCode()
    {
        // Folds the members in the order Equals checks them, multiplying the running hash by a
        // constant before adding each next hash. Equal values therefore always hash equally, and
        // swapped range and space values usually do not.
        var hash = EqualityComparer<ColorRange>.Default.GetHashCode(_colorRange);
        hash = hash * -1521134295 + EqualityComparer<ColorSpace>.Default.GetHashCode(_colorSpace);
        return hash * -1521134295 + EqualityComparer<ImagePixelFormatEnum>.Default.GetHashCode(PixelFormat);
    }

    public override bool Equals(object obj) => obj is ImageFormat other && Equals(other);

    /// <summary>
    /// Compares the fields directly; this matches comparing the properties because the properties
    /// only return these fields.
    /// </summary>
    public bool Equals(ImageFormat other)
        => EqualityComparer<ColorRange>.Default.Equals(_colorRange, other._colorRange)
           && EqualityComparer<ColorSpace>.Default.Equals(_colorSpace, other._colorSpace)
           && EqualityComparer<ImagePixelFormatEnum>.Default.Equals(PixelFormat, other.PixelFormat);
}
