/*
 * Resize modes: none, absolute size or percentage.
 */
namespace MelraLin.Video.Core
{
	public enum VideoResizeSizeTypeEnum
	{
		None,
		Absolute,
		Percentage
	}
}
