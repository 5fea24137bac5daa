/*
 * XML DTO naming the data file of one pressure pad.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="PressurePad")]
    public class PressurePad
    {
        [XmlElement(ElementName ="DataFileName")]
        public string DataFileName { get; set; }
    }
}
