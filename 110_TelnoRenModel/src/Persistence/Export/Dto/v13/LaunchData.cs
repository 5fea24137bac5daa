/*
 * XML shape of the launch figures for one shot: ball speed, angles and spin, club speed, path,
 * face, loft and ratios such as smash factor. Every value is a nullable double, so a figure left
 * unset stays null instead of becoming zero. The element names match the property names one for
 * one. Renaming a property alone does not change the file format, but editing an ElementName does.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "LaunchData")]
    public class LaunchData
    {
        /// <summary>
        /// Units and sign conventions are not fixed here; values pass through exactly as the
        /// producing code set them.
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

        [XmlElement(ElementName = "DCOR")]
        public double? DCOR { get; set; }

        [XmlElement(ElementName = "DynamicLoft")]
        public double? DynamicLoft { get; set; }

        [XmlElement(ElementName = "FaceAngle")]
        public double? FaceAngle { get; set; }

        [XmlElement(ElementName = "ImpactElevation")]
        public double? ImpactElevation { get; set; }

        /// <summary>
        /// SmashFactor is stored as its own element and is not recomputed from BallSpeed and
        /// ClubSpeed on read. It can therefore disagree with them if either one is edited.
        /// </summary>
        [XmlElement(ElementName = "SmashFactor")]
        public double? SmashFactor { get; set; }

        [XmlElement(ElementName = "SpinAxisHorizontal")]
        public double? SpinAxisHorizontal { get; set; }

        [XmlElement(ElementName = "SpinAxisVertical")]
        public double? SpinAxisVertical { get; set; }

        /// <summary>
        /// SpinRate sits beside the separate back spin and side spin magnitudes, and nothing here
        /// ties the three together.
        /// </summary>
        [XmlElement(ElementName = "SpinRate")]
        public double? SpinRate { get; set; }
    }
}
