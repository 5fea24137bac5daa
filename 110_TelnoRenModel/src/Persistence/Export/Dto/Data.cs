/*
 * Groups the data sections of a take: motion plate version, force plates, bookmarks, pressure
 * pads, launch monitor data and video clips. XmlSerializer leaves out any section whose property
 * is null.
 */
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="Data")]
    public class Data
    {
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int MotionPlateVersion { get; set; }
        [XmlElement(ElementName ="ForcePlates")]
        public ForcePlates ForcePlates { get; set; }
        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }
        [XmlElement(ElementName = "PressurePads")]
        public PressurePads PressurePads { get; set; }
        /// <summary>
        /// Readers must match the element name with its lowercase "d".
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }
        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }
}
