/*
 * Holds an optional origin, a point array and an optional update time for a clip's force vector
 * calibration.
 */
using System;
using System.Xml.Serialization;
using MelraLin.Utils.Types;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "ForceVectorCalibration")]
public class ForceVectorCalibration
{

    [XmlElement(ElementName = "Origin")]
    public PointF? Origin { get; set; }

    /// <summary>
    /// XmlElement on an array writes each point as its own Points element.
    /// </summary>
    [XmlElement(ElementName = "Points")]
    public PointF[] Points { get; set; } = null!;

    [XmlElement(ElementName = "LastUpdate")]
    public DateTime? LastUpdate { get; set; }

}
