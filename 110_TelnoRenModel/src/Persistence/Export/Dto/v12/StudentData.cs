/*
 * XML shape for the student tied to a take. Every field except Links is free text, including
 * BirthYear and Handicap, so no format is enforced on write or read.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "StudentData")]
	public class StudentData
	{
		[XmlElement(ElementName = "Firstname")]
		public string Firstname
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Lastname")]
		public string Lastname
		{
			get;
			set;
		}

		[XmlElement(ElementName = "BirthYear")]
		public string BirthYear
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Address")]
		public string Address
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Phone")]
		public string Phone
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Email")]
		public string Email
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Handicap")]
		public string Handicap
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Info")]
		public string Info
		{
			get;
			set;
		}

		/// <summary>
		/// Links is the only non-string member: it is always written, and a missing element reads
		/// as false.
		/// </summary>
		[XmlElement(ElementName = "Links")]
		public bool Links
		{
			get;
			set;
		}
	}
}
