/*
 * Lens correction values for a clip, stored as two flat double arrays. Each value is written as
 * its own repeated element; for example, three values give three CameraMatrix siblings.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "LensIntrinsicsCorrection")]
public class LensIntrinsicsCorrection
{
    [XmlElement(ElementName = "CameraMatrix")]
    public double[] CameraMatrix { get; set; } = null!;

    [XmlElement(ElementName = "DistortionCoefficients")]
    public double[] DistortionCoefficients { get; set; } = null!;
}
