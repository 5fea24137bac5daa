/*
 * Holds the field order and output mode for deinterlacing, both defaulting to None.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Collect.Core.Video;

public sealed record VideoDeinterlaceFilter(
	VideoDeinterlaceFieldOrderEnum FieldOrder = VideoDeinterlaceFieldOrderEnum.None,
	VideoDeinterlaceOutputModeEnum OutputMode = VideoDeinterlaceOutputModeEnum.None) {
	/// <summary>
	/// True only when both settings are None, as in a parameterless instance.
	/// </summary>
	public bool IsDefault => FieldOrder == VideoDeinterlaceFieldOrderEnum.None && OutputMode == VideoDeinterlaceOutputModeEnum.None;
}
