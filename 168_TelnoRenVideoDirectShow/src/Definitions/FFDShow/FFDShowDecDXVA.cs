namespace TelnoRen.Video.DirectShow.Definitions.FFDShow
{
	public partial class FFDShowFilters
	{
		/// <summary>
		/// The ffdshow DXVA video decoder filter (FFDShow\ffdshow.ax). Its COM class id is nowhere in the tree, so this class carries none: the id
		/// it stands for names no class in the filter's file, creating the filter fails, and callers
		/// report the filter as missing.
		/// </summary>
		public class FFDShowDecDXVA
		{
		}
	}
}
