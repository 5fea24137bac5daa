/*
 * XML shape for student details: name, birth year, contact fields, handicap and notes as text, a
 * Links flag, a foot length, and an optional centre of mass, with the measurements named in
 * millimetres.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "StudentData")]
    public class StudentData
    {
        [XmlElement(ElementName = "Firstname")]
        public string Firstname { get; set; }

        [XmlElement(ElementName = "Lastname")]
        public string Lastname { get; set; }

        /// <summary>
        /// Kept as a string, so the format does not check that it holds a number.
        /// </summary>
        [XmlElement(ElementName = "BirthYear")]
        public string BirthYear { get; set; }

        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }

        [XmlElement(ElementName = "Phone")]
        public string Phone { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// Handicap is text as well, so no numeric range is enforced.
        /// </summary>
        [XmlElement(ElementName = "Handicap")]
        public string Handicap { get; set; }

        [XmlElement(ElementName = "Info")]
        public string Info { get; set; }

        [XmlElement(ElementName = "Links")]
        public bool Links { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        /// <summary>
        /// Each coordinate is nullable and can be absent on its own, whereas FootLengthMm is a
        /// plain int and reads 0 when missing.
        /// </summary>
        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }
    }
}
