/*
 * Root XML shape of an exported take. It carries the take's id, online id, rating, sport, comment
 * and date, plus nested session, student, club and data objects and the exporter version.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "Take")]
	public class Take
	{
		/// <summary>
		/// Members take the implicit values 0 to 3 from Unrated upward; XmlSerializer stores the
		/// names, not these numbers.
		/// </summary>
		public enum RatingEnum
		{
			Unrated,
			OneStar,
			TwoStars,
			ThreeStars
		}

		/// <summary>
		/// Explicit values keep the numbers stable if members are inserted. The XML still holds
		/// names, so renaming a member breaks reading files that use the old name.
		/// </summary>
		public enum SportEnum
		{
			Other = 0,
			Golf = 1,
			Archery = 2,
			Badminton = 3,
			Baseball = 4,
			Basketball = 5,
			Bowling = 6,
			Cheerleading = 7,
			Cricket = 8,
			Crossfit = 9,
			Cycling = 10,
			Dance = 11,
			Diving = 12,
			FigureSkating = 13,
			Football = 14,
			Gymnastics = 15,
			Hockey = 16,
			Lacrosse = 17,
			Rowing = 18,
			Rugby = 19,
			Running = 20,
			Skiing = 21,
			AmericanFootball = 22,
			Softball = 23,
			Swimming = 24,
			Tennis = 25,
			HighJump = 26,
			LongJump = 27,
			TripleJump = 28,
			VerticalJump = 29,
			Javelin = 30,
			DiscusThrow = 31,
			Dart = 32,
			HammerThrow = 33,
			Hurdles = 34,
			Volleyball = 35,
			Weightlifting = 36,
			Snowboard = 37,
			Skateboard = 38,
			SkiJump = 39,
			Fitness = 40
		}

		[XmlElement(ElementName = "Comment")]
		public string Comment
		{
			get;
			set;
		}

		[XmlElement(ElementName = "SportID")]
		public SportEnum SportID
		{
			get;
			set;
		}

		[XmlElement(ElementName = "OnlineID")]
		public int OnlineID
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Club")]
		public Club Club
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Session")]
		public Session Session
		{
			get;
			set;
		}

		[XmlElement(ElementName = "StudentData")]
		public StudentData StudentData
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Data")]
		public Data Data
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Id")]
		public int Id
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Rating")]
		public RatingEnum Rating
		{
			get;
			set;
		}

		/// <summary>
		/// Serialized under the element name Date rather than DateTicks, so the property can be
		/// renamed freely but the element name must stay.
		/// </summary>
		[XmlElement(ElementName = "Date")]
		public long DateTicks
		{
			get;
			set;
		}

		[XmlElement(ElementName = "ExporterVersion")]
		public int ExporterVersion
		{
			get;
			set;
		}
	}
}
