/*
 * Gathers what the launch monitor produced for a take. It holds the monitor type, paths to the
 * ball and club trajectory files, three landing results and the launch figures.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;
    using MelraLin.Collect.Core.LaunchMonitor;

    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// LaunchMonitorType comes from the MelraLin.Collect.Core.LaunchMonitor namespace, so
        /// changes to that type can change this file format.
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitorType")]
        public LaunchMonitorType LaunchMonitorType { get; set; }

        [XmlElement(ElementName = "BallTrajectoryFilePath")]
        public string BallTrajectoryFilePath { get; set; }

        [XmlElement(ElementName = "ClubTrajectoryFilePath")]
        public string ClubTrajectoryFilePath { get; set; }

        /// <summary>
        /// Each landing section and LaunchData is optional. A null section writes no element, and a
        /// missing one reads back null.
        /// </summary>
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
