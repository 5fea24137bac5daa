/*
 * Holds four integer crop margins, one for each image edge.
 */
namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraSettingsEntryCropVM
	{
		int Bottom { get; set; }

		int Left { get; set; }

		int Right { get; set; }

		int Top { get; set; }
	}
}
