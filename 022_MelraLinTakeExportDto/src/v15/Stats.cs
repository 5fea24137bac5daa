/*
 * Holds the stat entries, each written as a Stat element under Stats.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName="Stats")]
public class Stats
{

    [XmlElement(ElementName = "Stat")]
    public List<Stat> Stat { get; set; } = null!;
}
