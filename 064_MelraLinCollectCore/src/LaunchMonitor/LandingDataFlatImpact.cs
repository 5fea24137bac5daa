/*
 * Mutable record of one landing point with nullable time, forward and side distance, horizontal
 * and vertical angles and speed, where null means not reported, plus a Valid flag that stays false
 * under the parameterless constructor.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class LandingDataFlatImpact
{
	public LandingDataFlatImpact()
	{
	}

	public LandingDataFlatImpact(bool valid, double? time, double? forwardDistance, double? sideDistance, double? horizontalAngle,
		double? verticalAngle, double? speed)
	{
		Time = time;
		ForwardDistance = forwardDistance;
		SideDistance = sideDistance;
		HorizontalAngle = horizontalAngle;
		VerticalAngle = verticalAngle;
		Speed = speed;
		Valid = valid;
	}

	public double? ForwardDistance { get; set; }
	public double? HorizontalAngle { get; set; }
	public double? SideDistance { get; set; }
	public double? Speed { get; set; }
	public double? Time { get; set; }
	public bool Valid { get; set; }
	public double? VerticalAngle { get; set; }
}
