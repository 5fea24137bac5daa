/*
 * Points to the force plate data file through a single text element.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "ForcePlateData")]
    public class ForcePlateData
    {
        [XmlElement(ElementName = "ForcePlateDataPath")]
        public string ForcePlateDataPath { get; set; }
    }
}
