/*
 * Groups a take's captured payloads under one Data element. It holds the motion plate version, the
 * force plate file reference, bookmarks, stance data, launch monitor data and video clips.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Data")]
    public class Data
    {
        /// <summary>
        /// This is a plain int, so it is always written and reads back as 0 when absent.
        /// </summary>
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int MotionPlateVersion { get; set; }

        [XmlElement(ElementName = "ForcePlateData")]
        public ForcePlateData ForcePlateData { get; set; }

        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }

        [XmlElement(ElementName = "StanceData")]
        public StanceData StanceData { get; set; }

        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }

        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }
}
