/*
 * XML shape for student details: name and contact fields and handicap as text, a Links flag, a
 * foot length, and an optional centre of mass, with the measurements named in millimetres.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v14
{
    [XmlRoot(ElementName = "StudentData")]
    public class StudentData
    {
        [XmlElement(ElementName = "Firstname")]
        public string Firstname { get; set; }

        [XmlElement(ElementName = "Lastname")]
        public string Lastname { get; set; }

        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }

        [XmlElement(ElementName = "Phone")]
        public string Phone { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// Stored as text, so no numeric format or range is enforced.
        /// </summary>
        [XmlElement(ElementName = "Handicap")]
        public string Handicap { get; set; }

        [XmlElement(ElementName = "Links")]
        public bool Links { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        /// <summary>
        /// Nullable per coordinate, while FootLengthMm is a plain int that reads 0 when absent.
        /// </summary>
        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }
    }
}
