/*
 * XML shape for one shot's launch readings, covering ball speed, angles and spin, club speed and
 * path, face angle, dynamic loft, attack angle, swing plane, impact elevation, smash factor and
 * DCOR. Each value is a nullable double, so an unsupplied reading stays null rather than becoming
 * zero. Nothing is calculated or range-checked here; the class only holds numbers.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Collect;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Video;

namespace MelraLin.Take.Export.Dto.v14
{
    [XmlRoot(ElementName = "LaunchData")]
    public class LaunchData
    {
        [XmlElement(ElementName = "AttackAngle")]
        public double? AttackAngle { get; set; }

        [XmlElement(ElementName = "SwingPlaneHorizontal")]
        public double? SwingPlaneHorizontal { get; set; }

        [XmlElement(ElementName = "SwingPlaneVertical")]
        public double? SwingPlaneVertical { get; set; }

        /// <summary>
        /// Back spin and side spin magnitudes are held next to SpinRate and the spin axis angles,
        /// and this class does not keep them in agreement.
        /// </summary>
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
        /// Taken as given, not derived here from the ball and club speeds.
        /// </summary>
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
