/*
 * XML shape for a club: its type as an enum written by member name, plus a free-text name.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v12
{
    [XmlRoot(ElementName = "Club")]
    public class Club
    {
        [XmlElement(ElementName = "Type")]
        public ClubTypeEnum Type { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
    }
}
