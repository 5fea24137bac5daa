/*
 * Club block of a take: a type enum written by member name, and a free-text name that is omitted
 * while null.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Club")]
public class Club
{

    [XmlElement(ElementName = "Type")]
    public ClubTypeEnum Type { get; set; }

    [XmlElement(ElementName = "Name")]
    public string Name { get; set; } = null!;

}
