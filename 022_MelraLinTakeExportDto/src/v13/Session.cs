/*
 * XML shape for a session: its name and its date held as a tick count in a long.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "Session")]
    public class Session
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "DateTicks")]
        public long DateTicks { get; set; }
    }
}
