/*
 * XML shape of one landing result: carry, side offset, angles, speed and time, plus a validity
 * flag.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "LandingFlatImpact")]
    public class LandingFlatImpact
    {
        /// <summary>
        /// The measurements are nullable, so an unset value reads back as null rather than as zero.
        /// </summary>
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        /// <summary>
        /// Valid is a plain bool: it is always written, and false when the element is missing.
        /// </summary>
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }
}
