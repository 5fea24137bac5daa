/*
 * XML shape for one video clip: its name, an angle label, flip and mirror flags, a rotation value,
 * the original source kind, and the file names of its thumbnail and video.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Video;

namespace MelraLin.Take.Export.Dto.v12
{
    [XmlRoot(ElementName = "Clip")]
    public class Clip
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Angle")]
        public string Angle { get; set; }

        /// <summary>
        /// A missing flag element reads as false.
        /// </summary>
        [XmlElement(ElementName = "Flip")]
        public bool Flip { get; set; }

        [XmlElement(ElementName = "Mirror")]
        public bool Mirror { get; set; }

        [XmlElement(ElementName = "Rotation")]
        public double Rotation { get; set; }

        /// <summary>
        /// Written as the enum member name, so a name the enum lacks makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "OriginalSourceType")]
        public VideoSourceTypeEnum OriginalSourceType { get; set; }

        [XmlElement(ElementName = "ThumbnailFilename")]
        public string ThumbnailFilename { get; set; }

        [XmlElement(ElementName = "VideoFilename")]
        public string VideoFilename { get; set; }
    }
}
