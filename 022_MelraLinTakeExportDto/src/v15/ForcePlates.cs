/*
 * Holds the force plate records. Each list item is written as a ForcePlate element directly under
 * ForcePlates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "ForcePlates")]
public class ForcePlates
{

    [XmlElement(ElementName = "ForcePlate")]
    public List<ForcePlate> ForcePlate { get; set; } = null!;

}
