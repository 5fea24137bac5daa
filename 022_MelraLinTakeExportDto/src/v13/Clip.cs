/*
 * XML shape for one video clip: a name, an angle label, flip and mirror flags, a rotation, the
 * original source kind, and the thumbnail and video file names.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Video;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "Clip")]
    public class Clip
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Angle")]
        public string Angle { get; set; }

        /// <summary>
        /// A missing Flip or Mirror element reads as false.
        /// </summary>
        [XmlElement(ElementName = "Flip")]
        public bool Flip { get; set; }

        [XmlElement(ElementName = "Mirror")]
        public bool Mirror { get; set; }

        [XmlElement(ElementName = "Rotation")]
        public double Rotation { get; set; }

        /// <summary>
        /// Stored by enum member name; a name the enum lacks makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "OriginalSourceType")]
        public VideoSourceTypeEnum OriginalSourceType { get; set; }

        [XmlElement(ElementName = "ThumbnailFilename")]
        public string ThumbnailFilename { get; set; }

        [XmlElement(ElementName = "VideoFilename")]
        public string VideoFilename { get; set; }
    }
}
