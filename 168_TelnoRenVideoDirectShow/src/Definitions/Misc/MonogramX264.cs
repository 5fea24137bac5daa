namespace TelnoRen.Video.DirectShow.Definitions.Misc
{
	/// <summary>
	/// The Monogram x264 encoder filter. Its COM class id is nowhere in the tree, so this class carries none: the id it
	/// stands for names no class in the filter's file, creating the filter fails (or yields no
	/// IBaseFilter), and callers report the filter as missing.
	/// </summary>
	public class MonogramX264
	{
	}
}
