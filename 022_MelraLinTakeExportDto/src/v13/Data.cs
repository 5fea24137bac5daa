/*
 * Groups a take's recorded data for XML: a MotionPlateVersion number plus sections for force
 * plates, bookmarks, pressure pads, launch monitor output and video clips, each left out of the
 * XML when null.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "Data")]
    public class Data
    {
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int MotionPlateVersion { get; set; }

        [XmlElement(ElementName = "ForcePlates")]
        public ForcePlates ForcePlates { get; set; }

        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }

        [XmlElement(ElementName = "PressurePads")]
        public PressurePads PressurePads { get; set; }

        /// <summary>
        /// XML names are case-sensitive, so the lower-case d must stay for existing files to match.
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }

        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }
}
