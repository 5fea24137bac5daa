/*
 * Immutable deinterlace settings; two derived properties report whether deinterlacing is requested
 * and how many output frames each input frame yields.
 */
namespace MelraLin.Video.Core;

public sealed record VideoDeinterlaceFilter(
    VideoDeinterlaceFieldOrderEnum FieldOrder = VideoDeinterlaceFieldOrderEnum.None,
    VideoDeinterlaceOutputModeEnum OutputMode = VideoDeinterlaceOutputModeEnum.None,
    VideoDeinterlaceQualityModeEnum QualityMode = VideoDeinterlaceQualityModeEnum.Standard,
    VideoDeinterlaceAlgorithmEnum Algorithm = VideoDeinterlaceAlgorithmEnum.Yadif,
    int? TargetOutputIndex = null
)
{
    /// <summary>
    /// Quality mode, algorithm and target index are not checked, so a record changing only those
    /// still counts as default.
    /// </summary>
    public bool IsDefault => FieldOrder is VideoDeinterlaceFieldOrderEnum.None && OutputMode is VideoDeinterlaceOutputModeEnum.None;
    public int FrameMultiplier => OutputMode is VideoDeinterlaceOutputModeEnum.DoubleFramerate ? 2 : 1;
}
