/*
 * Points a clip to its motion capture data file by name.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "MotionCapture")]
public class MotionCapture
{

    [XmlElement(ElementName = "DataFileName")]
    public string DataFileName { get; set; } = null!;

}
