/*
 * Maps each ResizeAlgorithmEnum value to a swscale scaling flag constant. Spline has no separate
 * flag here and uses the Lanczos one.
 */
using FFmpeg.AutoGen.Bindings.DllImport;

using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;

using static FFmpeg.AutoGen.Bindings.DllImport.swscale;

namespace MelraLin.Video.FFmpeg.Filtering;

//ReSharper disable once InconsistentNaming
public static class ImageFilteringQualityModeExtensions
{
    /// <summary>
    /// Values outside the six listed cases throw ArgumentOutOfRangeException, with the value
    /// attached to the exception data.
    /// </summary>
    public static int ToFFmpegSWSFlags(this ResizeAlgorithmEnum m)
    => m switch
    {
        ResizeAlgorithmEnum.NearestNeighbor => SWS_POINT,
        ResizeAlgorithmEnum.Bilinear => SWS_BILINEAR,
        ResizeAlgorithmEnum.Cubic => SWS_BICUBIC,
        ResizeAlgorithmEnum.AREA => SWS_AREA,
        ResizeAlgorithmEnum.Lanczos => SWS_LANCZOS,
        ResizeAlgorithmEnum.Spline => SWS_LANCZOS,
        _ => throw new ArgumentOutOfRangeException(nameof(m)).AddData(m, nameof(m))
    };
}
