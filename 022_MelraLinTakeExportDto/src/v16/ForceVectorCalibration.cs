/*
 * Force vector calibration for a clip: an optional origin, a point array and an optional update
 * time. Each array item becomes its own Points element.
 */
using System;
using System.Xml.Serialization;
using MelraLin.Utils.Types;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "ForceVectorCalibration")]
public class ForceVectorCalibration
{

	[XmlElement(ElementName = "Origin")]
	public PointF? Origin { get; set; }

	[XmlElement(ElementName = "Points")]
	public PointF[] Points { get; set; } = null!;

	[XmlElement(ElementName = "LastUpdate")]
	public DateTime? LastUpdate { get; set; }

}
