/*
 * Root XML shape for one exported take: ids, comment, sport, rating and date, the club, session
 * and student parts, the recorded Data, foot length and centre of mass, and an ExporterVersion
 * number. Nested parts are references and are left out of the XML when null.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "Take")]
    public class Take
    {
        [XmlElement(ElementName = "Comment")]
        public string Comment { get; set; }

        [XmlElement(ElementName = "SportID")]
        public SportEnum SportID { get; set; }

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

        [XmlElement(ElementName = "Rating")]
        public RatingEnum Rating { get; set; }

        /// <summary>
        /// The XML element is Date, not DateTicks, so renaming the property leaves files unchanged
        /// but changing ElementName stops existing files from matching.
        /// </summary>
        [XmlElement(ElementName = "Date")]
        public long DateTicks { get; set; }

        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        /// <summary>
        /// A plain int, so a file without this element reads it as 0.
        /// </summary>
        [XmlElement(ElementName = "ExporterVersion")]
        public int ExporterVersion { get; set; }
    }
}
