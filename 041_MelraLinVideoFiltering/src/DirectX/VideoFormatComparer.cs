/*
 * Equality comparer for ImageFormat that always compares pixel format and compares range and color
 * space only when enabled. The hash mixes in exactly the fields being compared, so formats that
 * count as equal also hash equal. A factory picks the flags from a given format, and its results
 * are memoized.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX;

public sealed class VideoFormatComparer(bool considerColorSpace, bool considerColorRange) 
    : IEqualityComparer<ImageFormat>
{
    private readonly bool _considerColorRange = considerColorRange;
    private readonly bool _considerColorSpace = considerColorSpace;

    public bool Equals(ImageFormat x, ImageFormat y)
    {
        if (x.PixelFormat != y.PixelFormat)
        {
            return false;
        }
        
        if (this._considerColorRange && x.ColorRange != y.ColorRange)
        {
            return false;
        }
        
        if (this._considerColorSpace && x.ColorSpace != y.ColorSpace)
        {
                return false;
        }
        
        return true;
    }

    public int GetHashCode(ImageFormat f)
    {
        // Example with both flags on: the hash is ((pf * 397) ^ range) * 397 ^ the color space
        // hash, where pf is the pixel format value.
        var hashCode = (int)f.PixelFormat;
        if (_considerColorRange)
        {
            hashCode = (hashCode * 397) ^ (int)f.ColorRange;
        }
        if (_considerColorSpace)
        {
            hashCode = (hashCode * 397) ^ f.ColorSpace.GetHashCode();
        }
        return hashCode;
    }
    
    private static readonly Func<ImageFormat, VideoFormatComparer> SmartVideoFormatComparerFunc = format =>
    {
        // A BT.2020 format turns off the color space check, and an Undefined range turns off the
        // range check. For example, Bt2020 with Limited gives new(false, true).
        var isBt2020 = format.ColorSpace == ColorSpace.Bt2020;

        var checkRange = format.ColorRange != ColorRange.Undefined;

        return new VideoFormatComparer(!isBt2020, checkRange);
    };
        
    public static readonly Func<ImageFormat, VideoFormatComparer> VideoFormatComparerFactory
        = SmartVideoFormatComparerFunc.ThreadsafeMemoize();

    /// <summary>
    /// Matches on pixel format alone.
    /// </summary>
    public static readonly VideoFormatComparer IgnoreColorComparer = new(false, false);
}
