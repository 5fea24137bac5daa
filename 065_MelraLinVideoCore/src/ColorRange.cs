/*
 * Color range values. MPEG aliases Reduced (1), and JPEG aliases Full (2).
 */
namespace MelraLin.Video.Core
{
	public enum ColorRange
	{
		UNSPECIFIED,
		Reduced,
		MPEG = 1,
		Full,
		JPEG = 2,
	}
}
