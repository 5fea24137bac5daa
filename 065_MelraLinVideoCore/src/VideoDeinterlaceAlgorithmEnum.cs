/*
 * Two deinterlace algorithms; Yadif is the zero default.
 */
namespace MelraLin.Video.Core;

public enum VideoDeinterlaceAlgorithmEnum
{
	Yadif,
	Bob,
}
