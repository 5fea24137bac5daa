/*
 * Declares the XML shape of one shot's launch measurements for export, with one element per
 * measurement that has the same name as its property.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Xml.Serialization;

    /// <summary>
    /// The root name applies only when this class is serialized on its own; nested inside
    /// LaunchMonitordata, the element name comes from that property's XmlElement attribute, which
    /// here is the same.
    /// </summary>
    [XmlRoot(ElementName = "LaunchData")]
    public class LaunchData
    {
        /// <summary>
        /// Every measurement is a nullable double, so a value that was never set stays distinct
        /// from a real 0.
        /// </summary>
        [XmlElement(ElementName = "AttackAngle")]
        public double? AttackAngle { get; set; }

        [XmlElement(ElementName = "SwingPlaneHorizontal")]
        public double? SwingPlaneHorizontal { get; set; }

        [XmlElement(ElementName = "SwingPlaneVertical")]
        public double? SwingPlaneVertical { get; set; }

        [XmlElement(ElementName = "BackSpinMagnitude")]
        public double? BackSpinMagnitude { get; set; }

        [XmlElement(ElementName = "BallHorizontalAngle")]
        public double? BallHorizontalAngle { get; set; }

        [XmlElement(ElementName = "BallSpeed")]
        public double? BallSpeed { get; set; }

        [XmlElement(ElementName = "BallVerticalAngle")]
        public double? BallVerticalAngle { get; set; }

        [XmlElement(ElementName = "ClubPath")]
        public double? ClubPath { get; set; }

        [XmlElement(ElementName = "ClubSpeed")]
        public double? ClubSpeed { get; set; }

        [XmlElement(ElementName = "SideSpinMagnitude")]
        public double? SideSpinMagnitude { get; set; }

        /// <summary>
        /// DCOR keeps its all-capitals spelling in the element name, and readers must match it
        /// exactly because XML names are case-sensitive.
        /// </summary>
        [XmlElement(ElementName = "DCOR")]
        public double? DCOR { get; set; }

        [XmlElement(ElementName = "DynamicLoft")]
        public double? DynamicLoft { get; set; }

        [XmlElement(ElementName = "FaceAngle")]
        public double? FaceAngle { get; set; }

        [XmlElement(ElementName = "ImpactElevation")]
        public double? ImpactElevation { get; set; }

        [XmlElement(ElementName = "SmashFactor")]
        public double? SmashFactor { get; set; }

        [XmlElement(ElementName = "SpinAxisHorizontal")]
        public double? SpinAxisHorizontal { get; set; }

        [XmlElement(ElementName = "SpinAxisVertical")]
        public double? SpinAxisVertical { get; set; }

        [XmlElement(ElementName = "SpinRate")]
        public double? SpinRate { get; set; }
    }
}
