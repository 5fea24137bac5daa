/*
 * Serialized motion capture entry that records only the name of its data file.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15
{
    [XmlRoot(ElementName = "MotionCapture")]
    public class MotionCapture
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }
    }
}
