/*
 * Three deinterlace quality modes; Standard is the zero default.
 */
namespace MelraLin.Video.Core;

public enum VideoDeinterlaceQualityModeEnum
{
	Standard,
	Fast,
	High,
}
