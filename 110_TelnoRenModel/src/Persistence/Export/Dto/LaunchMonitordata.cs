/*
 * Holds the launch monitor results of a take: the monitor type, the file paths of the ball and
 * club trajectories, three sets of landing results, and the launch data. Each part is a separate
 * DTO written as its own child element.
 */
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Collect.Core;
using LaunchMonitor = MelraLin.Collect.Core.LaunchMonitor;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// Enum from MelraLin.Collect.Core, written by member name, so renaming a member there
        /// changes the export format.
        /// </summary>
        [XmlElement(ElementName ="LaunchMonitorType")]
        public LaunchMonitor.LaunchMonitorType LaunchMonitorType { get; set; }
        /// <summary>
        /// The trajectory data lives in the files these paths name, not inline in this XML.
        /// </summary>
        [XmlElement(ElementName ="BallTrajectoryFilePath")]
        public string BallTrajectoryFilePath { get; set; }
        [XmlElement(ElementName ="ClubTrajectoryFilePath")]
        public string ClubTrajectoryFilePath { get; set; }
        /// <summary>
        /// The three landing DTOs share one shape but have distinct element names, so their order
        /// and names identify which result is which.
        /// </summary>
        [XmlElement(ElementName ="LandingFlatImpact")]
        public LandingFlatImpact LandingFlatImpact { get; set; }
        [XmlElement(ElementName ="LandingLastMeasured")]
        public LandingLastMeasured LandingLastMeasured { get; set; }
        [XmlElement(ElementName ="LandingTotal")]
        public LandingTotal LandingTotal { get; set; }
        [XmlElement(ElementName ="LaunchData")]
        public LaunchData LaunchData { get; set; }
    }
}
