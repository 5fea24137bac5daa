/*
 * Name and email of the take's owner. Each is omitted from the XML while null.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Owner")]
public class Owner
{

    [XmlElement(ElementName = "Name")]
    public string Name { get; set; } = null!;

    [XmlElement(ElementName = "Email")]
    public string Email { get; set; } = null!;

}
