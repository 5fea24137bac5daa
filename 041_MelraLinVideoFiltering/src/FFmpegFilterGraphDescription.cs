/*
 * Describes an FFmpeg filter graph setup: the transforms, the source media type, the accepted
 * destination formats and whether to scale away a non-square pixel aspect ratio. Descriptions
 * compare by value, so two with the same settings and the same destination formats in the same
 * order are equal.
 */
using System;
using System.Linq;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering;

public struct FFmpegFilterGraphDescription : IEquatable<FFmpegFilterGraphDescription>
{
    public FFmpegFilterGraphDescription(
        ImageProcessingTransforms transforms, 
        ImageMediaType srcMediaType, 
        ImageFormat[] dstVideoFormats,
        bool scaleToRemoveAspectRatio = false)
    {
        Transforms = transforms;
        // Both reference arguments are required and null throws here, though the setters accept
        // any value afterwards.
        SrcMediaType = srcMediaType ?? throw new ArgumentNullException(nameof(srcMediaType));
        DstVideoFormats = dstVideoFormats ?? throw new ArgumentNullException(nameof(dstVideoFormats));
        ScaleToRemoveAspectRatio = scaleToRemoveAspectRatio;
    }

    public ImageProcessingTransforms Transforms { get; set; }

    public ImageMediaType SrcMediaType { get; set; }
    
    public ImageFormat[] DstVideoFormats { get; set; }

    public bool ScaleToRemoveAspectRatio { get; set; }

    public bool Equals(FFmpegFilterGraphDescription other)
    {
        // Destination formats must match element by element and in order, so [A, B] and [B, A] are
        // unequal.
        return Equals(Transforms, other.Transforms) && Equals(SrcMediaType, other.SrcMediaType) &&
               DstVideoFormats.SequenceEqual(other.DstVideoFormats) &&
               ScaleToRemoveAspectRatio == other.ScaleToRemoveAspectRatio;
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        return obj is FFmpegFilterGraphDescription && Equals((FFmpegFilterGraphDescription)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = Transforms.GetHashCode();
            // Each field is folded in by multiplying by 397 and XORing, with overflow wrapping
            // silently under unchecked.
            hashCode = (hashCode * 397) ^ (SrcMediaType?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (DstVideoFormats?.GetHashCodeAggregate() ?? 0);
            hashCode = (hashCode * 397) ^ ScaleToRemoveAspectRatio.GetHashCode();
            return hashCode;
        }
    }

    public override string ToString()
    {
        return $$"""{{nameof(FFmpegFilterGraphDescription)}}: SrcMediaType: {{SrcMediaType}}, Transforms: {{Transforms}}, DstVideoFormats: {{string.Join(", ", DstVideoFormats)}} ScaleToRemoveAspectRatio: {{ScaleToRemoveAspectRatio}}""";
    }
}
