namespace MelraLin.Video.Core;

using System;
using System.Drawing;
using MelraLin.Utils.Types;
using Size = MelraLin.Utils.Types.Size;

/// <summary>
/// Unified crop/pad borders. Positive values crop, negative values pad.
/// </summary>
public sealed record VideoCropFilter
{
    // minimum size left on an axis after cropping
    public const int MinCroppedSize = 2;

    public double CropBottom { get; init; }
    public double CropLeft { get; init; }
    public double CropRight { get; init; }
    public double CropTop { get; init; }
    public Color PaddingColor { get; init; }

    /// <summary>
    /// Checks the four borders only; PaddingColor is ignored.
    /// </summary>
    public bool IsEmpty => CropLeft == 0 && CropRight == 0 && CropTop == 0 && CropBottom == 0;

    /// <summary>
    /// Sum of the top and bottom borders after a step-1 clamp to <paramref name="srcHeight"/>.
    /// </summary>
    public double GetCropHeight(int srcHeight)
    {
        var (cropTop, cropBottom) = ClampAxis(CropTop, CropBottom, srcHeight, step: 1, padFilter: false, ffmpeg: false);
        return cropTop + cropBottom;
    }

    /// <summary>
    /// Sum of the left and right borders after a step-1 clamp to <paramref name="srcWidth"/>.
    /// </summary>
    public double GetCropWidth(int srcWidth)
    {
        var (cropLeft, cropRight) = ClampAxis(CropLeft, CropRight, srcWidth, step: 1, padFilter: false, ffmpeg: false);
        return cropLeft + cropRight;
    }

    /// <summary>
    /// Geometry-only (step-1) clamp, without padding alignment.
    /// </summary>
    public VideoCropFilter ClampToFrame(Size srcSize) => ClampToFrame(srcSize, 1, 1, padFilter: false, ffmpeg: false);

    /// <summary>
    /// Clamps crop borders to the frame, aligned to the <see cref="ChromaAlignment"/> steps.
    /// </summary>
    public VideoCropFilter ClampToFrame(Size srcSize, ChromaAlignment alignment) => ClampToFrame(srcSize, alignment.Horizontal, alignment.Vertical, HasPadding, ffmpeg: true);

    private VideoCropFilter ClampToFrame(Size srcSize, int horizontalStep, int verticalStep, bool padFilter, bool ffmpeg)
    {
        var (cropLeft, cropRight) = ClampAxis(CropLeft, CropRight, srcSize.Width, horizontalStep, padFilter, ffmpeg);
        var (cropTop, cropBottom) = ClampAxis(CropTop, CropBottom, srcSize.Height, verticalStep, padFilter, ffmpeg);

        // Returning the same instance when nothing changed lets callers compare by reference
        // cheaply.
        if (cropLeft == CropLeft && cropRight == CropRight && cropTop == CropTop && cropBottom == CropBottom)
            return this;

        return this with
        {
            CropLeft = cropLeft,
            CropRight = cropRight,
            CropTop = cropTop,
            CropBottom = cropBottom,
        };
    }

    /// <summary>Output <see cref="Size"/> of cropped image</summary>
    public Size GetCroppedSize(Size srcSize, ChromaAlignment alignment)
    {
        var clamped = ClampToFrame(srcSize, alignment);
        var padFilter = clamped.HasPadding;
        // Only positive borders count as crop; pure padding leaves the crop step off.
        var cropFilter = clamped.CropLeft > 0 || clamped.CropRight > 0 || clamped.CropTop > 0 || clamped.CropBottom > 0;

        return new Size(
            OutputLength(clamped.CropLeft, clamped.CropRight, srcSize.Width, alignment.Horizontal, padFilter, cropFilter),
            OutputLength(clamped.CropTop, clamped.CropBottom, srcSize.Height, alignment.Vertical, padFilter, cropFilter));
    }

    private bool HasPadding => CropLeft < 0 || CropRight < 0 || CropTop < 0 || CropBottom < 0;

    private static (double first, double second) ClampAxis(double first, double second, int srcLength, int step, bool padFilter, bool ffmpeg)
    {
        var a = Math.Max(first, 0);
        var b = Math.Max(second, 0);
        var totalCrop = a + b;
        var padded = PaddedLength(first, second, srcLength, step, padFilter);
        // Smallest multiple of step that is at least MinCroppedSize, e.g. step 4 gives 4 and step
        // 1 gives 2.
        var min = (MinCroppedSize + step - 1) / step * step;
        // Largest total crop this axis can take; never negative, so a frame shorter than min
        // allows no crop at all.
        var maxAxis = Math.Max(padded - min, 0);
        // Borders that already fit, including pure padding, are returned unchanged.
        if (totalCrop <= maxAxis)
            return (first, second);

        // floor each axis to slot boundary, preserving left:right = a:b proportions
        var floorTo = Math.Max(MinCroppedSize, step);

        if (ffmpeg)
        {
            // With only one side cropping, that side takes the whole allowance; a padding side
            // keeps its negative value.
            if (a == 0 || b == 0)
                return (first > 0 ? FloorTo(maxAxis, floorTo) : first, second > 0 ? FloorTo(maxAxis, floorTo) : second);

            // Both sides crop here, so the allowance is split in the a:b ratio. E.g. a=30, b=10,
            // maxAxis=20, step 2: 15 floors to 14 and 5 floors to 4.
            return (FloorTo(a * maxAxis / totalCrop, floorTo), FloorTo(b * maxAxis / totalCrop, floorTo));
        }
        else
        {
            // Scale both crops by the same factor, then floor each; negative (padding) sides pass
            // through.
            var aspectRatio = maxAxis / totalCrop;
            return (first > 0 ? FloorTo(a * aspectRatio, floorTo) : first, second > 0 ? FloorTo(b * aspectRatio, floorTo) : second);
        }
    }

    // padded length on one axis after padding but before any crop shrink
    private static double PaddedLength(double first, double second, int srcLength, int step, bool padFilter)
    {
        var unclamped = srcLength + Math.Max(-first, 0) + Math.Max(-second, 0);

        if (!padFilter)
            return unclamped;

        // The padding filter yields a whole number of pixels, floored to the chroma step; e.g.
        // 101.5 with step 2 gives 100.
        return FloorTo(Math.Floor(unclamped), step);
    }

    // output length on one axis after padding and cropping
    private static int OutputLength(double first, double second, int srcLength, int step, bool padFilter, bool cropFilter)
    {
        var length = PaddedLength(first, second, srcLength, step, padFilter);
        if (cropFilter)
            length = FloorTo(Math.Round(length - Math.Max(first, 0) - Math.Max(second, 0), MidpointRounding.ToEven), step);

        return (int)length;
    }

    private static double FloorTo(double value, int step) => Math.Floor(value / step) * step;

    public static VideoCropFilter FromRectangleF(Size srcSize, RectangleF rect, Color? backgroundColor = null)
    {
        // Borders are measured from the rectangle to the frame edges, so a rectangle reaching past
        // the frame gives negative borders, that is padding.
        return new VideoCropFilter
        {
            CropLeft = rect.Left,
            CropTop = rect.Top,
            CropRight = srcSize.Width - rect.Right,
            CropBottom = srcSize.Height - rect.Bottom,
            PaddingColor = backgroundColor ?? Color.Black,
        };
    }
}
