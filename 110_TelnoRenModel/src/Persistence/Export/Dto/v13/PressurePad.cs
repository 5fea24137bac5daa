/*
 * Links one pressure pad's data file to its layout device and pad identifiers, all held as text.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "PressurePad")]
    public class PressurePad
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        /// <summary>
        /// These are plain strings with no format check; a null value writes no element.
        /// </summary>
        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "PressurePadId")]
        public string PressurePadId { get; set; }
    }
}
