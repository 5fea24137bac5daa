/*
 * Sensor plate settings: an integer version, an optional gap and an optional layout identifier.
 * The two nullable values stay null unless the file supplies them.
 */
using System;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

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
