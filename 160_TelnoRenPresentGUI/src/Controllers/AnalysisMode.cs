/*
 * Two analysis modes, Capture and Playback, with fixed values 0 and 1.
 */
namespace TelnoRen.Present.GUI.Controllers
{
	public enum AnalysisMode
	{
		Capture = 0,
		Playback = 1,
	}
}
