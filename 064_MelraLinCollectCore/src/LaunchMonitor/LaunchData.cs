namespace MelraLin.Collect.Core.LaunchMonitor;

/// <summary>
/// Important notes:
/// Club - When inside, telnoren refers to the club.  The name from the device could be either ball or club
/// Ball - When inside, telnoren refers to the ball.  The name from the device could be either ball or club
/// </summary>
public sealed class LaunchData
{
	public LaunchData()
	{
	}

	/// <summary>
	/// The arguments are matched by position and many of them share a type, so swapping two values
	/// compiles without error.
	/// </summary>
	public LaunchData(double? clubSpeed, double? ballSpeed, double? smashFactor, double? ballHorizontalAngle,
		double? ballVerticalAngle, double? dynamicLoft, double? faceAngle, double? spinRate, double? spinAxisHorizontal,
		double? spinAxisVertical, double? clubPath, double? attackAngle, double? swingPlaneHorizontal, double? swingPlaneVertical,
		double? dcor, double? backspinMagnitude, double? sidespinMagnitude, double? impactElevation)
	{
		ClubSpeed = clubSpeed;
		BallSpeed = ballSpeed;
		SmashFactor = smashFactor;
		BallHorizontalAngle = ballHorizontalAngle;
		BallVerticalAngle = ballVerticalAngle;
		DynamicLoft = dynamicLoft;
		FaceAngle = faceAngle;
		SpinRate = spinRate;
		SpinAxisHorizontal = spinAxisHorizontal;
		SpinAxisVertical = spinAxisVertical;
		ClubPath = clubPath;
		AttackAngle = attackAngle;
		SwingPlaneHorizontal = swingPlaneHorizontal;
		SwingPlaneVertical = swingPlaneVertical;
		DCOR = dcor;
		BackspinMagnitude = backspinMagnitude;
		SidespinMagnitude = sidespinMagnitude;
		ImpactElevation = impactElevation;
	}

	/// <summary>
	/// Every value is nullable, because a device may not report every measure for a shot.
	/// </summary>
	public double? ClubSpeed { get; set; }
	public double? BallSpeed { get; set; }
	public double? SmashFactor { get; set; }
	public double? BallHorizontalAngle { get; set; }
	public double? BallVerticalAngle { get; set; }
	public double? DynamicLoft { get; set; }
	public double? FaceAngle { get; set; }
	public double? SpinRate { get; set; }
	public double? SpinAxisHorizontal { get; set; }
	public double? SpinAxisVertical { get; set; }
	public double? ClubPath { get; set; }
	public double? AttackAngle { get; set; }
	public double? SwingPlaneHorizontal { get; set; }
	public double? SwingPlaneVertical { get; set; }
	public double? DCOR { get; set; }
	/// <summary>
	/// In revolutions per minute.
	/// </summary>
	public double? BackspinMagnitude { get; set; }
	/// <summary>
	/// The unit is not stated here. It is not safe to assume it matches BackspinMagnitude.
	/// </summary>
	public double? SidespinMagnitude { get; set; }
	public double? ImpactElevation { get; set; }

}
