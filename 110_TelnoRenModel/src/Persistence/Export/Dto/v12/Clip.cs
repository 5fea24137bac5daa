/*
 * XML shape of one recorded video clip. It holds the clip's display settings (angle, flip, mirror,
 * rotation), the kind of source it came from, and the file names of its video and thumbnail.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Clip")]
    public class Clip
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Angle")]
        public string Angle { get; set; }

        [XmlElement(ElementName = "Flip")]
        public bool Flip { get; set; }

        [XmlElement(ElementName = "Mirror")]
        public bool Mirror { get; set; }

        [XmlElement(ElementName = "Rotation")]
        public double Rotation { get; set; }

        /// <summary>
        /// XmlSerializer stores the enum member's name, not its number. Renaming a member breaks
        /// reading files already written, and an unknown name makes deserialization fail.
        /// </summary>
        [XmlElement(ElementName = "OriginalSourceType")]
        public VideoSourceType OriginalSourceType { get; set; }

        [XmlElement(ElementName = "ThumbnailFilename")]
        public string ThumbnailFilename { get; set; }

        [XmlElement(ElementName = "VideoFilename")]
        public string VideoFilename { get; set; }

        /// <summary>
        /// The explicit numbers fix the in-memory values only; the XML text depends on the member
        /// names.
        /// </summary>
        public enum VideoSourceType
        {
            Unknown = 0,
            DirectShow = 1,
            DV = 2,
            ProsilicaGigE = 3,
            PointGrey = 4,
            File = 5,
            IDSUEye = 6,
            Ximea = 7,
            Halcon = 8,
            DebugCam = 9
        }
    }
}
