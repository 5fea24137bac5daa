/*
 * Describes an image as its ImageFormat plus pixel size, aspect ratios and a flipped flag. The
 * public constructors turn a NativeImageSize or loose format fields into an ImageFormat and then
 * delegate to the main constructor. A shared ImageMediaTypeCache hands out instances keyed by the
 * same values. DisplaySize scales only the width by the pixel aspect ratio, and ToString lists
 * every property on one line.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

/// <summary>
/// Describes video properties of an image with specific format, pixel resolution and aspect ratio.
/// </summary>
public sealed partial record ImageMediaType
{
    /// <summary>
    /// Caches the instances of ImageMediaType by image format, size, etc.
    /// </summary>
    public static readonly ImageMediaTypeCache Cache = new();
    
    public ImageFormat ImageFormat { get; init; }
    public Size Size { get; private set; }
    /// <summary>
    /// Height is kept and width is multiplied by PixelAR, then truncated to an int: a width of 720
    /// with a PixelAR of 8/9 gives 640.
    /// </summary>
    public Size DisplaySize => Size with { Width = (int) (Size.Width * (double)PixelAR) }; // display dimensions corrected by PAR
    public Rational StorageAR { get; private set; }
    public Rational DisplayAR { get; private set; }
    [Obsolete]
    public Rational SampleAR { get => PixelAR; private set => PixelAR = value; } // Left for compatibility
    public bool IsFlipped { get; private set; }

    public ImageMediaType(NativeImageSize nativeImageSize, 
        ColorRange colorRange, 
        ColorSpace colorSpace, 
        bool isFlipped = false, 
        Rational pixelAspect = default)
        : this(new ImageFormat(nativeImageSize.PixelFormat, colorRange, colorSpace), 
            nativeImageSize.Size,
            isFlipped,
            pixelAspect)
    {
    }

    public ImageMediaType(
        ImagePixelFormatEnum pixelFormat, 
        ColorRange colorRange, 
        ColorSpace colorSpace,
        Size size, 
        bool isFlipped = false,
        Rational pixelAspect = default)
        : this(new ImageFormat(pixelFormat, colorRange, colorSpace), size, isFlipped, pixelAspect)
    {
    }
    
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ImageMediaType");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
    
    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, rather
        // than letting deeply nested formatting overflow it.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("ImageFormat = ");
        builder.Append(this.ImageFormat.ToString());
        builder.Append(", Size = ");
        builder.Append(Size.ToString());
        builder.Append(", DisplaySize = ");
        builder.Append(DisplaySize.ToString());
        builder.Append(", StorageAR = ");
        builder.Append(StorageAR.ToString());
        builder.Append(", DisplayAR = ");
        builder.Append(DisplayAR.ToString());
        builder.Append(", PixelAR = ");
        builder.Append(PixelAR.ToString());
        builder.Append(", SampleAR = ");
        // SampleAR is obsolete but still printed, so it repeats the PixelAR value printed just
        // before it.
        builder.Append(SampleAR.ToString());
        builder.Append(", IsFlipped = ");
        builder.Append(IsFlipped.ToString());
        return true;
    }
}
