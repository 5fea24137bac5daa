/*
 * XML shape for one pressure pad entry: its data file name and its layout device and pad ids, all
 * held as strings.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v14
{
    [XmlRoot(ElementName = "PressurePad")]
    public class PressurePad
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "PressurePadId")]
        public string PressurePadId { get; set; }
    }
}
