/*
 * One pressure pad record: a data file name, a layout device identifier and a pad identifier. All
 * are strings and are left out while null.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "PressurePad")]
public class PressurePad
{

    [XmlElement(ElementName = "DataFileName")]
    public string DataFileName { get; set; } = null!;

    [XmlElement(ElementName = "LayoutDeviceId")]
    public string LayoutDeviceId { get; set; } = null!;

    [XmlElement(ElementName = "PressurePadId")]
    public string PressurePadId { get; set; } = null!;
}
