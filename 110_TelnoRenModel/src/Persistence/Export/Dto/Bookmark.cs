/*
 * XML DTO for one bookmark in an exported take. It holds a name, a time as a raw long tick count,
 * a default flag and a type GUID.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="Bookmark")]
    public class Bookmark
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "TimeTicks")]
        public long TimeTicks { get; set; }
        [XmlElement(ElementName = "IsDefault")]
        public bool IsDefault { get; set; }
        [XmlElement(ElementName = "TypeID")]
        public Guid TypeID { get; set; }
    }
}
