namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
	/// <summary>
	/// Mirror/flip
	/// </summary>
	public class TffProcVideo
	{
	}
}
