/*
 * Describes one exported pressure pad as three strings: its data file name, a layout device id and
 * the pad id.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Xml.Serialization;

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
