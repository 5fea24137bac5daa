/*
 * XML shape of one video clip. It holds the clip's orientation settings, the source kind it was
 * recorded from, and the names of its video and thumbnail files.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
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
        /// XmlSerializer writes the member name, such as File, not its number. Renaming a member
        /// therefore breaks existing files, and unknown names fail on read.
        /// </summary>
        [XmlElement(ElementName = "OriginalSourceType")]
        public VideoSourceType OriginalSourceType { get; set; }

        [XmlElement(ElementName = "ThumbnailFilename")]
        public string ThumbnailFilename { get; set; }

        [XmlElement(ElementName = "VideoFilename")]
        public string VideoFilename { get; set; }

        /// <summary>
        /// The numbers are fixed here, but the XML carries only the names.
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
