/*
 * Wraps the bookmark list. Each item is written as a sibling Bookmark element with no inner
 * wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "Bookmarks")]
public class Bookmarks
{

	[XmlElement(ElementName = "Bookmark")]
	public List<Bookmark> Bookmark { get; set; } = null!;

}
