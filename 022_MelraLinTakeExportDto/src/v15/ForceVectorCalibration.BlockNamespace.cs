/*
 * Serialized shape of a force vector calibration: an optional origin, its points and an optional
 * update time.
 */
using System;
using System.Xml.Serialization;
using MelraLin.Utils.Types;

namespace MelraLin.Take.Export.Dto.v15
{
    [XmlRoot(ElementName="ForceVectorCalibration")]
	public class ForceVectorCalibration {
		[XmlElement(ElementName="Origin")]
		public PointF? Origin { get; set; }

		/// <summary>
		/// Each point is written as its own Points element, with no wrapper.
		/// </summary>
		[XmlElement(ElementName="Points")]
		public PointF[] Points { get; set; }

		[XmlElement(ElementName="LastUpdate")]
		public DateTime? LastUpdate { get; set; }
	}
}
