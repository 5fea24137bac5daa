/*
 * XML DTO with the student's personal and body data. BirthYear and Handicap are strings and are
 * written as given, with no parsing or checks. FootLengthMm is not nullable, so it is always
 * written, as 0 when unset. The center-of-mass coordinates are nullable and can be absent.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="StudentData")]
    public class StudentData
    {
        [XmlElement(ElementName ="Firstname")]
        public string Firstname { get; set; }
        [XmlElement(ElementName ="Lastname")]
        public string Lastname { get; set; }
        [XmlElement(ElementName ="BirthYear")]
        public string BirthYear { get; set; }
        [XmlElement(ElementName ="Address")]
        public string Address { get; set; }
        [XmlElement(ElementName ="Phone")]
        public string Phone { get; set; }
        [XmlElement(ElementName ="Email")]
        public string Email { get; set; }
        [XmlElement(ElementName ="Handicap")]
        public string Handicap { get; set; }
        [XmlElement(ElementName ="Info")]
        public string Info { get; set; }
        [XmlElement(ElementName ="Links")]
        public bool Links { get; set; }
        [XmlElement(ElementName ="FootLengthMm")]
        public int FootLengthMm { get; set; }
        [XmlElement(ElementName ="CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }
        [XmlElement(ElementName ="CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }
        [XmlElement(ElementName ="CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }
    }
}
