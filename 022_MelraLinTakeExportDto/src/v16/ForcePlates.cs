/*
 * Holds force plate records. Each list item is written as a ForcePlate element under ForcePlates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "ForcePlates")]
public class ForcePlates
{

	[XmlElement(ElementName = "ForcePlate")]
	public List<ForcePlate> ForcePlate { get; set; } = null!;

}
