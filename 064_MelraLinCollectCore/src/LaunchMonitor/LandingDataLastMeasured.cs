/*
 * Mutable holder for a last-measured landing sample: nullable time, forward and side distance, two
 * angles and speed stay null unless given, and Valid starts false with the parameterless
 * constructor.
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class LandingDataLastMeasured
{
	public LandingDataLastMeasured()
	{
	}

	public LandingDataLastMeasured(bool valid, double? time, double? forwardDistance, double? sideDistance,
		double? horizontalAngle, double? verticalAngle, double? speed)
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
