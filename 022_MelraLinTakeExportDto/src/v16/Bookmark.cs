/*
 * One bookmark of an exported take: a name, a tick position, a default flag that reads as false
 * when absent, and a type identifier.
 */
using System;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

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
