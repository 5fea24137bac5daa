/*
 * Links one force plate's data file to its layout device and plate identifiers, all held as plain
 * text.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "ForcePlate")]
    public class ForcePlate
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        /// <summary>
        /// The identifiers are strings, so no format is checked on read or write; a null one writes
        /// no element.
        /// </summary>
        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "ForcePlateId")]
        public string ForcePlateId { get; set; }
    }
}
