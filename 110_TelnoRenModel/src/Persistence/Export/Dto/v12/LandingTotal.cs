/*
 * XML shape for the total landing of a shot, with the same seven elements as LandingLastMeasured
 * under its own root name.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "LandingTotal")]
	public class LandingTotal
	{
		/// <summary>
		/// A null measurement stays null after a round trip instead of turning into 0.
		/// </summary>
		[XmlElement(ElementName = "Carry")]
		public double? Carry
		{
			get;
			set;
		}

		[XmlElement(ElementName = "HorizontalAngle")]
		public double? HorizontalAngle
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Side")]
		public double? Side
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Speed")]
		public double? Speed
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Time")]
		public double? Time
		{
			get;
			set;
		}

		/// <summary>
		/// Being a non-nullable bool, Valid is always written and defaults to false if the element
		/// is absent.
		/// </summary>
		[XmlElement(ElementName = "Valid")]
		public bool Valid
		{
			get;
			set;
		}

		[XmlElement(ElementName = "VerticalAngle")]
		public double? VerticalAngle
		{
			get;
			set;
		}
	}
}
