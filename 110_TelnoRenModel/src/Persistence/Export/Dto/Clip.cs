/*
 * XML DTO for one exported video clip. It holds the clip name, an angle label, the flip, mirror
 * and rotation display settings, the source type it was recorded from, and the thumbnail and video
 * file names.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="Clip")]
    public class Clip
    {
        /// <summary>
        /// XmlSerializer writes this enum by member name. Renaming a member changes the export
        /// format, and reading a name that is not in the enum fails.
        /// </summary>
        public enum VideoSourceType
        {
            /// <summary>
            /// do not specify a specific type
            /// </summary>
            Unknown,
            DirectShow,
            DV,
            ProsilicaGigE,
            PointGrey,
            File,
            IDSUEye,
            Ximea,
            Halcon,
            /// <summary>
            /// Create debug/simulation videos
            /// </summary>
            DebugCam
        }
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
        /// Defaults to Unknown when it is not set, because Unknown is the first member.
        /// </summary>
        [XmlElement(ElementName = "OriginalSourceType")]
        public VideoSourceType OriginalSourceType { get; set; }
        [XmlElement(ElementName = "ThumbnailFilename")]
        public string ThumbnailFilename { get; set; }
        [XmlElement(ElementName = "VideoFilename")]
        public string VideoFilename { get; set; }
    }

}
