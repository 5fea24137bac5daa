/*
 * One force plate record: a data file name plus layout and plate identifiers. All three are kept
 * as strings and omitted from the XML while null.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "ForcePlate")]
public class ForcePlate
{

    [XmlElement(ElementName = "DataFileName")]
    public string DataFileName { get; set; } = null!;

	[XmlElement(ElementName = "LayoutDeviceId")]
	public string LayoutDeviceId { get; set; } = null!;

	[XmlElement(ElementName = "ForcePlateId")]
	public string ForcePlateId { get; set; } = null!;

}
