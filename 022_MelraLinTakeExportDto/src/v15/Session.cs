/*
 * Session details for a take: a name, a tick count kept as a raw long, a test set name, and a
 * session type enum written by member name.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Session;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Session")]
public class Session
{

    [XmlElement(ElementName = "Name")]
    public string Name { get; set; } = null!;

    [XmlElement(ElementName = "DateTicks")]
    public long DateTicks { get; set; }

    [XmlElement(ElementName = "TestSetName")]
    public string TestSetName { get; set; } = null!;

    [XmlElement(ElementName = "Type")]
    public SessionTypeEnum Type { get; set; }
}
