/*
 * XML shape for the last-measured landing of a shot, with element names matching the property
 * names for XmlSerializer.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "LandingLastMeasured")]
	public class LandingLastMeasured
	{
		/// <summary>
		/// Nullable doubles stay null when their element is absent, so a missing measurement is not
		/// mistaken for 0.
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
		/// Valid is a plain bool, so it is always written and reads as false when its element is
		/// missing.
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
