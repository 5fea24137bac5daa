using System.Drawing;

namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
	/// <summary>
	/// Color Options
	/// </summary>
	public class Tco
	{
	}
}
