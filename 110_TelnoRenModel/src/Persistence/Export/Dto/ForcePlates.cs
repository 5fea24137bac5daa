/*
 * ForcePlate names the data file of one force plate. ForcePlates lists them as repeated ForcePlate
 * elements with no wrapper.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
	[XmlRoot(ElementName ="ForcePlate")]
	public class ForcePlate
	{
		[XmlElement(ElementName ="DataFileName")]
		public string DataFileName { get; set; }
	}

	[XmlRoot(ElementName ="ForcePlates")]
	public class ForcePlates
	{
		[XmlElement(ElementName ="ForcePlate")]
		public List<ForcePlate> ForcePlate { get; set; }
	}
}
