/*
 * Five chroma denoise profiles in declared order; Light is zero.
 */
namespace MelraLin.Video.Core;

public enum ChromaDenoiseProfileEnum
{
	Light,
	Standard,
	Strong,
	Heavy,
	Custom,
}
