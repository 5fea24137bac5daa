/*
 * Holds one bookmark entry of an exported take as XML. When the IsDefault element is missing, it
 * reads back as false, because the initializer runs before any elements are applied.
 */
using System;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Bookmark")]
public class Bookmark
{
    [XmlElement(ElementName = "Name")]
    public string Name { get; set; } = null!;

    [XmlElement(ElementName = "TimeTicks")]
    public long TimeTicks { get; set; }

    [XmlElement(ElementName = "IsDefault")]
    public bool IsDefault { get; set; } = false;

	[XmlElement(ElementName = "TypeID")]
	public Guid TypeID { get; set; }
}
