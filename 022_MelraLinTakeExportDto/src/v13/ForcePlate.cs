/*
 * XML shape for one force plate entry: the name of its data file plus layout device and plate ids,
 * all kept as strings.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "ForcePlate")]
    public class ForcePlate
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "ForcePlateId")]
        public string ForcePlateId { get; set; }
    }
}
