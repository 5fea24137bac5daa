/*
 * XML DTO for the total landing results: the same carry, angle, side, speed and time fields as the
 * other landing DTOs, each nullable, plus a Valid flag that is always written.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="LandingTotal")]
    public class LandingTotal
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }
        [XmlElement(ElementName ="HorizontalAngle")]
        public double? HorizontalAngle { get; set; }
        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }
        [XmlElement(ElementName ="Speed")]
        public double? Speed { get; set; }
        [XmlElement(ElementName ="Time")]
        public double? Time { get; set; }
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }
        [XmlElement(ElementName ="VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }
}
