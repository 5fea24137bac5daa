/*
 * XML shape for one launch monitor's output in a take: the monitor type, paths to the ball and
 * club trajectory files, three landing readings and the launch data. Each nested part is a
 * reference, so a null part is left out when written.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Collect;
using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// Written by enum member name; an unknown name makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitorType")]
        public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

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
