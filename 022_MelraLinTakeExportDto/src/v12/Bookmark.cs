/*
 * Plain XML shape for one bookmark: a name, a time held as a tick count, a default flag and a type
 * Guid.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v12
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
        /// Text that does not parse as a Guid makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "TypeID")]
        public System.Guid TypeID { get; set; }
    }
}
