/*
 * Holds the bookmarks as repeated Bookmark elements placed directly under Bookmarks, with no extra
 * list wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v12
{
    [XmlRoot(ElementName = "Bookmarks")]
    public class Bookmarks
    {
        [XmlElement(ElementName = "Bookmark")]
        public List<Bookmark> Bookmark { get; set; }
    }
}
