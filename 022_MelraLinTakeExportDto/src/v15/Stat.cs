/*
 * One indicator and value pair for a take's stats. Both members are nullable, and the class has no
 * XmlRoot of its own.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.DataSharing.Definitions;

namespace MelraLin.Take.Export.Dto.v15;

public class Stat
{
    [XmlElement(ElementName = "Indicator")]
    public IndicatorTypeEnum? Indicator { get; set; }

    [XmlElement(ElementName = "Value")]
    public int? Value { get; set; }
}
