/*
 * XML shape for one bookmark, holding its name, a tick-count time, a default flag and a type Guid.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v13
{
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
        /// Text that is not a valid Guid makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "TypeID")]
        public System.Guid TypeID { get; set; }
    }
}
