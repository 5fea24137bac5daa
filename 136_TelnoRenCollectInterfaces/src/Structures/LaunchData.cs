/*
 * Mutable set of launch measurements for one shot, exposed through ILaunchData. Every value is
 * nullable, so a measurement that was never set stays null rather than reading as zero.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class LaunchData : ILaunchData
    {
        /// <summary>
        /// All properties start null. Assigning a different LaunchData object to the network
        /// client's LaunchData property raises OnLaunchData; changing values on the current object
        /// does not.
        /// </summary>
        public double? ClubSpeed { get; set; }
        public double? BallSpeed { get; set; }
        public double? SmashFactor { get; set; }
        public double? BallHorizontalAngle { get; set; }
        public double? BallVerticalAngle { get; set; }
        public double? DynamicLoft { get; set; }
        public double? FaceAngle { get; set; }
        public double? SpinRate { get; set; }
        public double? SpinAxisHorizontal { get; set; }
        public double? SpinAxisVertical { get; set; }
        public double? ClubPath { get; set; }
        public double? AttackAngle { get; set; }
        public double? SwingPlaneHorizontal { get; set; }
        public double? SwingPlaneVertical { get; set; }
        public double? ClubStrikeDirection { get; set; }
        public double? ClubStrikeDirectionVertical { get; set; }
        public double? DCOR { get; set; }
        public double? BackspinMagnitude { get; set; }
        public double? SidespinMagnitude { get; set; }
        public double? SidespinMod { get; set; }
        public double? ImpactElevation { get; set; }
    }
}
