/*
 * Defines the XML shape of an exported take in the v14 format for XmlSerializer. It is one root
 * Take element holding plain values and nested Club, Session, StudentData and Data elements.
 * Element names, not property names, fix the file format.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v14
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
        /// Element Date holds DateTime ticks as a long, so an absent element reads back as 0, the
        /// minimum date, rather than as missing.
        /// </summary>
        [XmlElement(ElementName = "Date")]
        public long DateTicks { get; set; }

        /// <summary>
        /// Nullable, so a null axis is left out of the XML and reads back as null, unlike
        /// FootLengthMm, which reads back as 0.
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

        [XmlElement(ElementName = "RecordApplicationVersion")]
        public string RecordApplicationVersion { get; set; }

        [XmlElement(ElementName = "ExportApplicationVersion")]
        public string ExportApplicationVersion { get; set; }
    }
}
