/*
 * XML DTO for the session a take belongs to: its name and its date as a raw long tick count.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="Session")]
    public class Session
    {
        [XmlElement(ElementName ="Name")]
        public string Name { get; set; }
        [XmlElement(ElementName ="DateTicks")]
        public long DateTicks { get; set; }
    }
}
