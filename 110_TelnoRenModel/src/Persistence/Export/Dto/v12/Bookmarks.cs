/*
 * Holds the bookmark list inside a take's Data element.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Bookmarks")]
    public class Bookmarks
    {
        /// <summary>
        /// Because the list carries XmlElement, each item is written as a sibling Bookmark element
        /// with no wrapper; a null or empty list writes no elements.
        /// </summary>
        [XmlElement(ElementName = "Bookmark")]
        public List<Bookmark> Bookmark { get; set; }
    }
}
