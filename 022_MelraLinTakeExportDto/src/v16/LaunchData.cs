/*
 * Launch monitor values for one shot, covering club delivery and ball launch. Every member is a
 * nullable double, so each metric can be absent independently. No units, ranges or computations
 * are applied here.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "LaunchData")]
public class LaunchData
{

	[XmlElement(ElementName = "AttackAngle")]
	public double? AttackAngle { get; set; }

	[XmlElement(ElementName = "SwingPlaneHorizontal")]
	public double? SwingPlaneHorizontal { get; set; }

	[XmlElement(ElementName = "SwingPlaneVertical")]
	public double? SwingPlaneVertical { get; set; }

	[XmlElement(ElementName = "BackSpinMagnitude")]
	public double? BackSpinMagnitude { get; set; }

	[XmlElement(ElementName = "BallHorizontalAngle")]
	public double? BallHorizontalAngle { get; set; }

	[XmlElement(ElementName = "BallSpeed")]
	public double? BallSpeed { get; set; }

	[XmlElement(ElementName = "BallVerticalAngle")]
	public double? BallVerticalAngle { get; set; }

	[XmlElement(ElementName = "ClubPath")]
	public double? ClubPath { get; set; }

	[XmlElement(ElementName = "ClubSpeed")]
	public double? ClubSpeed { get; set; }

	[XmlElement(ElementName = "SideSpinMagnitude")]
	public double? SideSpinMagnitude { get; set; }

	[XmlElement(ElementName = "DCOR")]
	public double? DCOR { get; set; }

	[XmlElement(ElementName = "DynamicLoft")]
	public double? DynamicLoft { get; set; }

	[XmlElement(ElementName = "FaceAngle")]
	public double? FaceAngle { get; set; }

	[XmlElement(ElementName = "ImpactElevation")]
	public double? ImpactElevation { get; set; }

	/// <summary>
	/// Stored as supplied. This class does not derive it from BallSpeed or ClubSpeed, so the three
	/// values are only as consistent as the writer makes them.
	/// </summary>
	[XmlElement(ElementName = "SmashFactor")]
	public double? SmashFactor { get; set; }

	[XmlElement(ElementName = "SpinAxisHorizontal")]
	public double? SpinAxisHorizontal { get; set; }

	[XmlElement(ElementName = "SpinAxisVertical")]
	public double? SpinAxisVertical { get; set; }

	/// <summary>
	/// Spin rate, spin axis and spin magnitudes are independent fields, and no relation between
	/// them is enforced here.
	/// </summary>
	[XmlElement(ElementName = "SpinRate")]
	public double? SpinRate { get; set; }

}
