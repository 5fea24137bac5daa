/*
 * Groups what is exported for one launch monitor reading: the monitor type, paths to separate ball
 * and club trajectory files, three landing records and the launch measurements.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using MelraLin.Collect.Core.LaunchMonitor;
    using System.Xml.Serialization;

    /// <summary>
    /// The root element is spelled with a lowercase d to match the class name, and XML matching is
    /// case-sensitive.
    /// </summary>
    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// XmlSerializer writes the enum by its member name.
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitorType")]
        public LaunchMonitorType LaunchMonitorType { get; set; }

        [XmlElement(ElementName = "BallTrajectoryFilePath")]
        public string BallTrajectoryFilePath { get; set; }

        [XmlElement(ElementName = "ClubTrajectoryFilePath")]
        public string ClubTrajectoryFilePath { get; set; }

        [XmlElement(ElementName = "LandingFlatImpact")]
        public LandingFlatImpact LandingFlatImpact { get; set; }

        [XmlElement(ElementName = "LandingLastMeasured")]
        public LandingLastMeasured LandingLastMeasured { get; set; }

        [XmlElement(ElementName = "LandingTotal")]
        public LandingTotal LandingTotal { get; set; }

        [XmlElement(ElementName = "LaunchData")]
        public LaunchData LaunchData { get; set; }
    }
}
