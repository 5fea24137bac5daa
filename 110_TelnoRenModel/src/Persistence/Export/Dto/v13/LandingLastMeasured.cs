/*
 * XML shape of the last measured landing point: carry, side, angles, speed, time and a validity
 * flag.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "LandingLastMeasured")]
    public class LandingLastMeasured
    {
        /// <summary>
        /// The nullable doubles keep "not set" apart from 0.0 through a save and load.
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
        /// Valid is always present in the output and defaults to false when absent on read.
        /// </summary>
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }
}
