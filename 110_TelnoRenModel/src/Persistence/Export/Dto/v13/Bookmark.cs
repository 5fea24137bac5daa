/*
 * XML shape of one named bookmark: a tick-count time, a default flag and a type identifier.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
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
        /// XmlSerializer writes this as Guid text. An absent element leaves Guid.Empty.
        /// </summary>
        [XmlElement(ElementName = "TypeID")]
        public Guid TypeID { get; set; }
    }
}
