/*
 * XML shape for one landing reading: carry, side, speed, time and horizontal and vertical angles,
 * each nullable so an absent value stays null, plus a Valid flag.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "LandingFlatImpact")]
    public class LandingFlatImpact
    {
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
        /// Not nullable, so a missing Valid element reads as false.
        /// </summary>
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }
}
