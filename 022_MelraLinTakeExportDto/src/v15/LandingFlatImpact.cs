/*
 * Flat-impact landing figures: carry, side, speed, time and two angles. Each is nullable, so an
 * unmeasured value stays null and is not written as zero.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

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
    /// Valid is not nullable, so a file without this element reads back as false.
    /// </summary>
    [XmlElement(ElementName = "Valid")]
    public bool Valid { get; set; }

    [XmlElement(ElementName = "VerticalAngle")]
    public double? VerticalAngle { get; set; }

}
