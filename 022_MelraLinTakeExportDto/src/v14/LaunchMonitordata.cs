/*
 * XML shape for a launch monitor's output: the monitor type, ball and club trajectory file paths,
 * three landing readings and the launch data. Nested parts are references, so any that is null is
 * left out when the object is written.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Collect;
using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace MelraLin.Take.Export.Dto.v14
{
    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// Written by enum member name, and a name the enum lacks makes deserialization throw.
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
