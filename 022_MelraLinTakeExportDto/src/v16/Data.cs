/*
 * Groups a take's sensor payload: plate settings, force plates, bookmarks, pressure pads, launch
 * monitor results and video clips. Each child stays out of the XML until assigned.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "Data")]
public class Data
{

	/// <summary>
	/// The XML element is MotionPlateVersion, not the property name. Only that string is visible in
	/// files.
	/// </summary>
	[XmlElement(ElementName = "MotionPlateVersion")]
	public int SensorPlateVersion { get; set; }

	[XmlElement(ElementName = "SensorPlate")]
	public SensorPlate SensorPlate { get; set; } = null!;

	[XmlElement(ElementName = "ForcePlates")]
	public ForcePlates ForcePlates { get; set; } = null!;

	[XmlElement(ElementName = "Bookmarks")]
	public Bookmarks Bookmarks { get; set; } = null!;

	[XmlElement(ElementName = "PressurePads")]
	public PressurePads PressurePads { get; set; } = null!;

	[XmlElement(ElementName = "LaunchMonitordata")]
	public LaunchMonitordata LaunchMonitordata { get; set; } = null!;

	[XmlElement(ElementName = "VideoClips")]
	public VideoClips VideoClips { get; set; } = null!;

}
