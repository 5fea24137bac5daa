/*
 * XML wrapper holding one string, StanceDataFilePath; a null value is omitted when serialized.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "StanceData")]
	public class StanceData
	{
		[XmlElement(ElementName = "StanceDataFilePath")]
		public string StanceDataFilePath
		{
			get;
			set;
		}
	}
}
