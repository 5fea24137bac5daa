/*
 * Links one launch monitor's output to a take: the device type, ball and club trajectory file
 * paths, three landing summaries and the launch values. The landing types share members but are
 * distinct classes, each written under its own element name.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "LaunchMonitordata")]
public class LaunchMonitordata
{

	/// <summary>
	/// Written by enum member name, so renaming a member of this enum breaks older files.
	/// </summary>
	[XmlElement(ElementName = "LaunchMonitorType")]
	public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

	[XmlElement(ElementName = "BallTrajectoryFilePath")]
	public string BallTrajectoryFilePath { get; set; } = null!;

	[XmlElement(ElementName = "ClubTrajectoryFilePath")]
	public string ClubTrajectoryFilePath { get; set; } = null!;

	[XmlElement(ElementName = "LandingFlatImpact")]
	public LandingFlatImpact LandingFlatImpact { get; set; } = null!;

	[XmlElement(ElementName = "LandingLastMeasured")]
	public LandingLastMeasured LandingLastMeasured { get; set; } = null!;

	[XmlElement(ElementName = "LandingTotal")]
	public LandingTotal LandingTotal { get; set; } = null!;

	[XmlElement(ElementName = "LaunchData")]
	public LaunchData LaunchData { get; set; } = null!;
}
