/*
 * Root of an exported take. It holds a comment, sport, online and local ids, rating, date,
 * exporter version, body measurements, and the Club, Session, StudentData and Data sections.
 * XmlSerializer walks this graph from Take downward, so the element names and enum member names of
 * every nested type define the file format. A null class-typed section is left out of the output,
 * while plain ints and enums are always written with their current values, 0 or the first member
 * by default.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Take")]
    public class Take
    {
        [XmlElement(ElementName = "Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// XmlSerializer writes the member name. An unset value is 0, which serializes as Other.
        /// </summary>
        [XmlElement(ElementName = "SportID")]
        public SportEnum SportID { get; set; }

        /// <summary>
        /// OnlineID and Id are separate plain ints, each written as 0 when unset.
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
        /// The property is named DateTicks but the element is named Date. Renaming the property
        /// keeps files compatible, while changing the ElementName does not.
        /// </summary>
        [XmlElement(ElementName = "Date")]
        public long DateTicks { get; set; }

        /// <summary>
        /// The take holds its own centre of mass and foot length beside the ones in StudentData,
        /// and nothing here keeps the two in step.
        /// </summary>
        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        /// <summary>
        /// This is a plain int: it is always written, and is 0 unless set.
        /// </summary>
        [XmlElement(ElementName = "ExporterVersion")]
        public int ExporterVersion { get; set; }

        /// <summary>
        /// Sports are written by name. A reader whose enum lacks a name found in a file fails to
        /// deserialize that take.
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
        /// Ratings are written by name, such as OneStar, not by number.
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
