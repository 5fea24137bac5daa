/*
 * XML list of bookmarks. Each item is written as a repeated Bookmark element directly inside
 * Bookmarks.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="Bookmarks")]
    public class Bookmarks
    {
        [XmlElement(ElementName ="Bookmark")]
        public List<Bookmark> Bookmark { get; set; }
    }
}
