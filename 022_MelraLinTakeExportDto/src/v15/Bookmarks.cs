/*
 * Wraps the take's bookmarks. Because the list carries XmlElement, each item is written as a
 * sibling Bookmark element with no extra wrapper around the list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Bookmarks")]
public class Bookmarks
{

    [XmlElement(ElementName = "Bookmark")]
    public List<Bookmark> Bookmark { get; set; } = null!;
}
