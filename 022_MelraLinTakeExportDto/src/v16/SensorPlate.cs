/*
 * Sensor plate settings: an integer version plus an optional gap and an optional layout
 * identifier, both of which stay null unless supplied.
 */
using System;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "SensorPlate")]
public class SensorPlate
{

	[XmlElement(ElementName = "Version")]
	public int Version { get; set; }

	[XmlElement(ElementName = "Gap")]
	public double? Gap { get; set; }

	[XmlElement(ElementName = "DeviceLayoutId")]
	public Guid? DeviceLayoutId { get; set; } = null!;

}
