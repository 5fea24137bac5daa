/*
 * XML shape of one named bookmark in an exported take. It holds a tick-count time, a default flag
 * and a type identifier.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Bookmark")]
    public class Bookmark
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "TimeTicks")]
        public long TimeTicks { get; set; }

        [XmlElement(ElementName = "IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// XmlSerializer writes the Guid in its standard hyphenated text form. A missing element
        /// reads back as Guid.Empty.
        /// </summary>
        [XmlElement(ElementName = "TypeID")]
        public Guid TypeID { get; set; }
    }
}
