/*
 * Simulator event kinds. Unknown comes first, so default(SimulatorEventId) is Unknown.
 */
namespace MelraLin.Collect.ForesightGC2
{
	public enum SimulatorEventId
	{
		Unknown,
		ShotReceived,
		ScreenImpact,
		SpinReceived,
		LaunchMonitorStatusChanged,
		HmtDataReceived
	}
}
