/*
 * Groups the sensor payload of a take: plate settings, force plates, bookmarks, pressure pads,
 * launch monitor results and video clips. Each child is its own wrapper type and stays out of the
 * XML until it is assigned.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Data")]
public class Data
{

    /// <summary>
    /// The element is named MotionPlateVersion while the property is SensorPlateVersion. Files
    /// depend on the element name, so that string must not change.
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
