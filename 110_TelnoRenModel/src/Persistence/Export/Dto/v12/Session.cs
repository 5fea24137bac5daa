/*
 * XML shape for the session a take belongs to: a name and a long DateTicks value written as a
 * plain number.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "Session")]
	public class Session
	{
		[XmlElement(ElementName = "Name")]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Readers must interpret this long the same way the writer produced it; nothing here
		/// converts it.
		/// </summary>
		[XmlElement(ElementName = "DateTicks")]
		public long DateTicks
		{
			get;
			set;
		}
	}
}
