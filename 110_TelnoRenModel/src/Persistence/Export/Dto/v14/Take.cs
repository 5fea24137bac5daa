/*
 * Root of an exported take. It holds a comment, sport, ids, rating, date, exporter version, body
 * measurements, the Club, Session, StudentData and Data sections, and the application versions
 * that recorded and exported it. XmlSerializer serializes this graph from Take downward, so the
 * element names and enum member names of every nested type form the file format. Null class-typed
 * sections and null strings are left out of the output, while plain ints and enums are always
 * written, 0 or the first member when unset.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Take")]
    public class Take
    {
        [XmlElement(ElementName = "Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Written by member name. An unset value is 0, which is written as Other.
        /// </summary>
        [XmlElement(ElementName = "SportID")]
        public SportEnum SportID { get; set; }

        /// <summary>
        /// OnlineID and Id are independent plain ints, each written as 0 when unset.
        /// </summary>
        [XmlElement(ElementName = "OnlineID")]
        public int OnlineID { get; set; }

        [XmlElement(ElementName = "Club")]
        public Club Club { get; set; }

        [XmlElement(ElementName = "Session")]
        public Session Session { get; set; }

        [XmlElement(ElementName = "StudentData")]
        public StudentData StudentData { get; set; }

        [XmlElement(ElementName = "Data")]
        public Data Data { get; set; }

        [XmlElement(ElementName = "Id")]
        public int Id { get; set; }

        /// <summary>
        /// The default value 0 serializes as Unrated.
        /// </summary>
        [XmlElement(ElementName = "Rating")]
        public RatingEnum Rating { get; set; }

        /// <summary>
        /// The element is named Date while the property is named DateTicks. The ElementName, not
        /// the property name, decides compatibility.
        /// </summary>
        [XmlElement(ElementName = "Date")]
        public long DateTicks { get; set; }

        /// <summary>
        /// These body values sit beside the copies in StudentData, and nothing here keeps the two
        /// sets in step.
        /// </summary>
        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        [XmlElement(ElementName = "ExporterVersion")]
        public int ExporterVersion { get; set; }

        /// <summary>
        /// Both application versions are plain strings with no format check. A null value writes no
        /// element and reads back null.
        /// </summary>
        [XmlElement(ElementName = "RecordApplicationVersion")]
        public string RecordApplicationVersion { get; set; }

        [XmlElement(ElementName = "ExportApplicationVersion")]
        public string ExportApplicationVersion { get; set; }

        /// <summary>
        /// Sports are written by name, so a reader whose enum lacks a name found in a file fails on
        /// it.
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

        /// <summary>
        /// Ratings are serialized by member name, not number.
        /// </summary>
        public enum RatingEnum
        {
            Unrated = 0,
            OneStar = 1,
            TwoStars = 2,
            ThreeStars = 3
        }
    }
}
