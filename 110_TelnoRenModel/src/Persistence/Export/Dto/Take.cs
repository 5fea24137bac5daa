/*
 * Root XML DTO of an exported take. It holds the comment, sport, online ID, club, session, student
 * data and Data section, plus the take's ID, rating, date, center of mass, foot length and
 * exporter version. The nested DTOs become child elements under the names given in XmlElement.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="Take")]
    public class Take
    {
        [XmlElement(ElementName ="Comment")]
        public string Comment { get; set; }
        [XmlElement(ElementName ="SportID")]
        public SportEnum SportID { get; set; }
        /// <summary>
        /// An int, so a take without an online ID is written as 0.
        /// </summary>
        [XmlElement(ElementName ="OnlineID")]
        public int OnlineID { get; set; }
        [XmlElement(ElementName ="Club")]
        public Club Club { get; set; }
        [XmlElement(ElementName ="Session")]
        public Session Session { get; set; }
        [XmlElement(ElementName ="StudentData")]
        public StudentData StudentData { get; set; }
        [XmlElement(ElementName ="Data")]
        public Data Data { get; set; }
        [XmlElement(ElementName ="Id")]
        public int Id { get; set; }
        [XmlElement(ElementName ="Rating")]
        public RatingEnum Rating { get; set; }
        /// <summary>
        /// The property is named DateTicks but is written as the element Date. Renaming the
        /// property leaves the XML unchanged, while changing ElementName breaks reading of existing
        /// exports.
        /// </summary>
        [XmlElement(ElementName ="Date")]
        public long DateTicks { get; set; }
        /// <summary>
        /// These center-of-mass and foot-length fields repeat the ones on StudentData, but sit at
        /// the take level.
        /// </summary>
        [XmlElement(ElementName ="CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }
        [XmlElement(ElementName ="CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }
        [XmlElement(ElementName ="CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }
        [XmlElement(ElementName ="FootLengthMm")]
        public int FootLengthMm { get; set; }
        [XmlElement(ElementName ="ExporterVersion")]
        public int ExporterVersion { get; set; }

        /// <summary>
        /// Written by member name, since XmlSerializer ignores EnumMember. An unset rating is
        /// Unrated, the first member.
        /// </summary>
        public enum RatingEnum
        {
            [EnumMember] Unrated,
            [EnumMember] OneStar,
            [EnumMember] TwoStars,
            [EnumMember] ThreeStars
        }

        /// <summary>
        /// Also written by member name, so adding members in the middle does not change existing
        /// XML, but renaming one does. An unset sport is Other.
        /// </summary>
        public enum SportEnum
        {
            [EnumMember] Other,
            [EnumMember] Golf,
            [EnumMember] Archery,
            [EnumMember] Badminton,
            [EnumMember] Baseball,
            [EnumMember] Basketball,
            [EnumMember] Bowling,
            [EnumMember] Cheerleading,
            [EnumMember] Cricket,
            [EnumMember] Crossfit,
            [EnumMember] Cycling,
            [EnumMember] Dance,
            [EnumMember] Diving,
            [EnumMember] FigureSkating,
            [EnumMember] Football,
            [EnumMember] Gymnastics,
            [EnumMember] Hockey,
            [EnumMember] Lacrosse,
            [EnumMember] Rowing,
            [EnumMember] Rugby,
            [EnumMember] Running,
            [EnumMember] Skiing,
            [EnumMember] AmericanFootball,
            [EnumMember] Softball,
            [EnumMember] Swimming,
            [EnumMember] Tennis,
            [EnumMember] HighJump,
            [EnumMember] LongJump,
            [EnumMember] TripleJump,
            [EnumMember] VerticalJump,
            [EnumMember] Javelin,
            [EnumMember] DiscusThrow,
            [EnumMember] Dart,
            [EnumMember] HammerThrow,
            [EnumMember] Hurdles,
            [EnumMember] Volleyball,
            [EnumMember] Weightlifting,
            [EnumMember] Snowboard,
            [EnumMember] Skateboard,
            [EnumMember] SkiJump
        }
    }
}
