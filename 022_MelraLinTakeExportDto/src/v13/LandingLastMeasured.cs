/*
 * XML shape for one landing reading: carry, side, speed, time and two angles, all nullable so a
 * value the source lacks stays null, plus a Valid flag.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "LandingLastMeasured")]
    public class LandingLastMeasured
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
        /// A plain bool, so when the element is absent it reads as false.
        /// </summary>
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }
}
