/*
 * Groups a take's captured payloads under one Data element. It holds the motion plate version,
 * bookmarks, launch monitor data and video clips, plus ForcePlates and PressurePads sections that
 * each list per-device entries.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Data")]
    public class Data
    {
        /// <summary>
        /// This is a plain int: it is always written, and reads back as 0 when missing.
        /// </summary>
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int MotionPlateVersion { get; set; }

        [XmlElement(ElementName = "ForcePlates")]
        public ForcePlates ForcePlates { get; set; }

        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }

        [XmlElement(ElementName = "PressurePads")]
        public PressurePads PressurePads { get; set; }

        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }

        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }
}
