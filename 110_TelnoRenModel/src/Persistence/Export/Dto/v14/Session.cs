/*
 * Names an exported session and keeps its date as a raw long, leaving conversion to and from
 * DateTime to the code that fills it.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Session")]
    public class Session
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "DateTicks")]
        public long DateTicks { get; set; }
    }
}
