/*
 * Audio sample formats, in packed and planar (P-suffixed) variants.
 */
namespace MelraLin.Video.Core
{
	public enum AudioFormatEnum
	{
		Unsigned8,
		Signed16,
		Signed32,
		Float,
		Double,
		Unsigned8P,
		Signed16P,
		Signed32P,
		FloatP,
		DoubleP
	}
}
