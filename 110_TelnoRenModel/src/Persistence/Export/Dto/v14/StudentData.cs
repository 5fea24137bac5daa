/*
 * XML shape of the person a take was recorded for. It holds names, contact details, handicap, the
 * Links flag, foot length and optional centre of mass values.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Xml.Serialization;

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
        /// Handicap is free text, so no numeric check or range applies.
        /// </summary>
        [XmlElement(ElementName = "Handicap")]
        public string Handicap { get; set; }

        /// <summary>
        /// Links is a plain bool: it is always written, and false when absent on read.
        /// </summary>
        [XmlElement(ElementName = "Links")]
        public bool Links { get; set; }

        /// <summary>
        /// FootLengthMm is always written, as 0 when unknown. The nullable centre of mass values
        /// that follow stay null when unset.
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
