/*
 * One indicator and value pair in a take's stats. Both are nullable, and the class declares no
 * XmlRoot.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.DataSharing.Definitions;

namespace MelraLin.Take.Export.Dto.v16;

public class Stat
{
	[XmlElement(ElementName = "Indicator")]
	public IndicatorTypeEnum? Indicator { get; set; }

	[XmlElement(ElementName = "Value")]
	public int? Value { get; set; }
}
