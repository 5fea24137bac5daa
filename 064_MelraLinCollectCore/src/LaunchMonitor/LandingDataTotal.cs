/*
 * Mutable holder for total landing values with a Valid flag and six nullable doubles for time,
 * forward and side distance, horizontal and vertical angle and speed; all stay null and Valid
 * stays false until set.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class LandingDataTotal
{
	public LandingDataTotal()
	{
	}

	public LandingDataTotal(bool valid, double? time, double? forwardDistance,
		double? sideDistance, double? horizontalAngle, double? verticalAngle, double? speed)
	{
		ForwardDistance = forwardDistance;
		SideDistance = sideDistance;
		HorizontalAngle = horizontalAngle;
		VerticalAngle = verticalAngle;
		Time = time;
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
