/*
 * Holds the bookmark list inside a take's Data element.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Bookmarks")]
    public class Bookmarks
    {
        /// <summary>
        /// Items are written as repeated Bookmark elements directly under Bookmarks; a null or
        /// empty list produces none.
        /// </summary>
        [XmlElement(ElementName = "Bookmark")]
        public List<Bookmark> Bookmark { get; set; }
    }
}
