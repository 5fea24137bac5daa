/*
 * Crop margins per edge turned into crop sizes and offsets, using absolute values so negative
 * margins count like positive ones.
 */
namespace MelraLin.Collect.Core.Video;

/// <summary>
///     class containing ffmpeg crop filter arguments
/// </summary>
public sealed record VideoCropFilter
{
    public int CropBottom { get; init; }
    public int CropLeft { get; init; }
    public int CropRight { get; init; }
    public int CropTop { get; init; }

    public bool IsEmpty => CropLeft == 0 && CropRight == 0 && CropTop == 0 && CropBottom == 0;

    public int GetCropHeight(int srcHeight)
    {
        // Caps the margin sum at 32 below the source height, e.g. top 10 and bottom 20 on a
        // 40-pixel source give min(30, 8) = 8.
        return Math.Min(Math.Abs(CropTop + CropBottom), srcHeight - 32);
    }

    public int GetCropWidth(int srcWidth)
    {
        return Math.Min(Math.Abs(CropRight + CropLeft), srcWidth - 32);
    }

    public int GetCropX()
    {
        return Math.Abs(CropLeft);
    }

    public int GetCropY()
    {
        return Math.Abs(CropTop);
    }
}
