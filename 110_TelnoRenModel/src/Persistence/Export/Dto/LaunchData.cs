using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    /// <summary>
    /// Every value is nullable so a monitor that does not report a metric leaves its element out
    /// instead of writing zero.
    /// </summary>
    [XmlRoot(ElementName ="LaunchData")]
    public class LaunchData
    {
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="AttackAngle")]
        public double? AttackAngle { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName = "SwingPlaneHorizontal")]
        public double? SwingPlaneHorizontal { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="SwingPlaneVertical")]
        public double? SwingPlaneVertical { get; set; }
        /// <summary>
        /// In RPM
        /// </summary>
        [XmlElement(ElementName ="BackSpinMagnitude")]
        public double? BackSpinMagnitude { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="BallHorizontalAngle")]
        public double? BallHorizontalAngle { get; set; }
        /// <summary>
        /// In MPH
        /// </summary>
        [XmlElement(ElementName ="BallSpeed")]
        public double? BallSpeed { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="BallVerticalAngle")]
        public double? BallVerticalAngle { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="ClubPath")]
        public double? ClubPath { get; set; }
        /// <summary>
        /// In MPH
        /// </summary>
        [XmlElement(ElementName ="ClubSpeed")]
        public double? ClubSpeed { get; set; }
        /// <summary>
        /// In RPM
        /// </summary>
        [XmlElement(ElementName ="SideSpinMagnitude")]
        public double? SideSpinMagnitude { get; set; }
        /// <summary>
        /// No unit is stated; stored as read from the monitor.
        /// </summary>
        [XmlElement(ElementName ="DCOR")]
        public double? DCOR { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="DynamicLoft")]
        public double? DynamicLoft { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName = "FaceAngle")]
        public double? FaceAngle { get; set; }
        /// <summary>
        /// In Millimeters
        /// </summary>
        [XmlElement(ElementName ="ImpactElevation")]
        public double? ImpactElevation { get; set; }
        /// <summary>
        /// Ratio of two speeds, so it has no unit; for example a BallSpeed of 150 with a ClubSpeed
        /// of 100 gives 1.5.
        /// </summary>
        [XmlElement(ElementName ="SmashFactor")]
        public double? SmashFactor { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="SpinAxisHorizontal")]
        public double? SpinAxisHorizontal { get; set; }
        /// <summary>
        /// In Degrees
        /// </summary>
        [XmlElement(ElementName ="SpinAxisVertical")]
        public double? SpinAxisVertical { get; set; }
        /// <summary>
        /// In RPM
        /// </summary>
        [XmlElement(ElementName ="SpinRate")]
        public double? SpinRate { get; set; }
    }
}
