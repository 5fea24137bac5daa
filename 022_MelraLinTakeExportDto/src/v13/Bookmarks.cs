/*
 * Bookmarks are written as repeated Bookmark elements straight inside Bookmarks, with no further
 * list wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "Bookmarks")]
    public class Bookmarks
    {
        [XmlElement(ElementName = "Bookmark")]
        public List<Bookmark> Bookmark { get; set; }
    }
}
