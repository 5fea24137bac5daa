/*
 * XML shape of the person a take was recorded for. It holds names, contact details, handicap,
 * free-text info, the Links flag, foot length and centre of mass values.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "StudentData")]
    public class StudentData
    {
        [XmlElement(ElementName = "Firstname")]
        public string Firstname { get; set; }

        [XmlElement(ElementName = "Lastname")]
        public string Lastname { get; set; }

        /// <summary>
        /// BirthYear and Handicap are free text, so no numeric range is enforced on read or write.
        /// </summary>
        [XmlElement(ElementName = "BirthYear")]
        public string BirthYear { get; set; }

        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }

        [XmlElement(ElementName = "Phone")]
        public string Phone { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "Handicap")]
        public string Handicap { get; set; }

        [XmlElement(ElementName = "Info")]
        public string Info { get; set; }

        /// <summary>
        /// Links is a plain bool, so it is always written and defaults to false when missing.
        /// </summary>
        [XmlElement(ElementName = "Links")]
        public bool Links { get; set; }

        /// <summary>
        /// FootLengthMm is a plain int that is always written, as 0 when unknown. The centre of
        /// mass values below are nullable and stay null when unset.
        /// </summary>
        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }
    }
}
