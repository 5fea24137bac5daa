/*
 * XML DTO with the same fields as the flat-impact and total landing DTOs, written under its own
 * LandingLastMeasured element. Any unmeasured value stays null, and Valid is always present.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="LandingLastMeasured")]
    public class LandingLastMeasured
    {
        [XmlElement(ElementName ="Carry")]
        public double? Carry { get; set; }
        [XmlElement(ElementName ="HorizontalAngle")]
        public double? HorizontalAngle { get; set; }
        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }
        [XmlElement(ElementName ="Speed")]
        public double? Speed { get; set; }
        [XmlElement(ElementName ="Time")]
        public double? Time { get; set; }
        [XmlElement(ElementName ="Valid")]
        public bool Valid { get; set; }
        [XmlElement(ElementName ="VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }
}
