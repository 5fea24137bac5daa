/*
 * Guesses colour metadata for a pixel format when the caller lacks it. IsRgb wraps IsRgbInternal
 * with ThreadsafeMemoize. GRAY8 and D3D11Texture_BGR0 count as RGB, and so does any format whose
 * enum name contains RGB or BGR. GuessDetails fills in only an unspecified colour space or an
 * undefined range. For the space it uses the size-aware GuessColorSpace: RGB for RGB formats,
 * otherwise BT.709 for larger frames and BT.601 for smaller ones.
 */
using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Core.Extensions;

public static class VideoFormatExtensions
{
    /// <summary>
    /// IsRgbInternal builds a new lambda on each read; this field reads it once, when the type
    /// initializes.
    /// </summary>
    public static readonly System.Func<ImagePixelFormatEnum, bool> IsRgb = 
        IsRgbInternal.ThreadsafeMemoize();
    
    static Func<ImagePixelFormatEnum, bool> IsRgbInternal =>
        (ImagePixelFormatEnum pixelFormat) =>
        {
            // GRAY8's name contains neither RGB nor BGR, so only this explicit test makes it count
            // as RGB.
            if (pixelFormat == ImagePixelFormatEnum.GRAY8
                || pixelFormat == ImagePixelFormatEnum.D3D11Texture_BGR0)
            {
                return true;
            }
            {
                // Name-based test: any format whose upper-cased name contains RGB or BGR, such as
                // BGRA32 or Bayer8_RGGB, is treated as RGB. The name is that of the member declared
                // first with this value, not of a later alias that other parts name it by.
                var tmp = typeof(ImagePixelFormatEnum).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .FirstOrDefault(f => (ImagePixelFormatEnum)f.GetValue(null) == pixelFormat)?.Name.ToUpperInvariant()
                    ?? pixelFormat.ToString().ToUpperInvariant();
                return tmp.Contains("RGB") || tmp.Contains("BGR");
            }
        };

    /// <summary>
    /// Size-free overload: a non-RGB format stays Unspecified here rather than getting a BT
    /// standard.
    /// </summary>
    public static ColorSpace GuessColorSpace(this ImagePixelFormatEnum pixelFormat)
    {
        if (IsRgb( pixelFormat ))
            return ColorSpace.RGB;

        return ColorSpace.Unspecified;
    }
    
    public static void GuessDetails(this ImagePixelFormatEnum pixelFormat, Utils.Types.Size size, 
        ref ColorSpace colorSpace, ref ColorRange colorRange)
    {
        // Values the caller supplied win; each one is filled only while it is still unspecified.
        if (colorSpace == ColorSpace.Unspecified)
        {
            colorSpace = GuessColorSpace( pixelFormat, size );
        }
        
        if (colorRange == ColorRange.Undefined)
        {
            colorRange = pixelFormat.GuessColorRange();
        }
    }
    
    public static ColorSpace GuessColorSpace(this ImagePixelFormatEnum pixelFormat, 
        Utils.Types.Size size)
    {
        // RGB formats return RGB whatever the frame size.
        if (IsRgb( pixelFormat ))
            return ColorSpace.RGB;

        // For 1280x720, the width test gives BT.709; 1024x600 also gives BT.709, since height 600
        // meets >= 600; 720x480 falls through to BT.601.
        if (size.Width > 1024 || size.Height >= 600)
            return ColorSpace.BT_709;

        if (size.Width <= 1024 || size.Height < 600)
            return ColorSpace.BT_601;
        
        return ColorSpace.Unspecified;
    }
}
