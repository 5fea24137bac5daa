/*
 * Flat record of one shot's launch monitor readings: device type, three landing groups, strike
 * values and sampled ball and club paths. Every reading is nullable, so a value the device did not
 * report stays null instead of zero.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class LaunchMonitorDataDto
    {
        public LaunchMonitorType DeviceType { get; set; }

        // LANDING

        // FlatImpact
        public bool? LandingFlatImpactValid { get; set; }
        /// <summary>
        /// Each landing group repeats the same six values after its Valid flag: time, carry, side,
        /// horizontal angle, vertical angle and speed.
        /// </summary>
        public double? LandingFlatImpactTime { get; set; }
        public double? LandingFlatImpactCarry { get; set; }
        public double? LandingFlatImpactSide { get; set; }
        public double? LandingFlatImpactHorizontalAngle { get; set; }
        public double? LandingFlatImpactVerticalAngle { get; set; }
        public double? LandingFlatImpactSpeed { get; set; }

        // LastMeasured
        public bool? LandingLastMeasuredValid { get; set; }
        /// <summary>
        /// Same six readings as the group above, next to its own nullable Valid flag.
        /// </summary>
        public double? LandingLastMeasuredTime { get; set; }
        public double? LandingLastMeasuredCarry { get; set; }
        public double? LandingLastMeasuredSide { get; set; }
        public double? LandingLastMeasuredHorizontalAngle { get; set; }
        public double? LandingLastMeasuredVerticalAngle { get; set; }
        public double? LandingLastMeasuredSpeed { get; set; }

        // Total
        public bool? LandingTotalValid { get; set; }
        /// <summary>
        /// Same six readings again, with LandingTotalValid as its flag; the three groups are
        /// independent properties and nothing here keeps them consistent.
        /// </summary>
        public double? LandingTotalTime { get; set; }
        public double? LandingTotalCarry { get; set; }
        public double? LandingTotalSide { get; set; }
        public double? LandingTotalHorizontalAngle { get; set; }
        public double? LandingTotalVerticalAngle { get; set; }
        public double? LandingTotalSpeed { get; set; }

        // How the ball was hit
        public double? AttackAngle { get; set; }
        /// <summary>
        /// BallSpeed and ClubSpeed are separate nullable readings, and nothing here derives
        /// SmashFactor from them.
        /// </summary>
        public double? BallHorizontalAngle { get; set; }
        public double? BallSpeed { get; set; }
        public double? BallVerticalAngle { get; set; }
        public double? ClubPath { get; set; }
        public double? ClubSpeed { get; set; }
        public double? DynamicLoft { get; set; }
        public double? FaceAngle { get; set; }
        public double? SmashFactor { get; set; }
        public double? SpinAxisHorizontal { get; set; }
        public double? SpinAxisVertical { get; set; }
        public double? SpinRate { get; set; }
        public double? SwingPlaneHorizontal { get; set; }
        public double? SwingPlaneVertical { get; set; }
        public double? SidespinMod { get; set; }
        public double? SidespinMagnitude { get; set; }
        public double? BackspinMagnitude { get; set; }
        public double? ImpactElevation { get; set; }

        // Dynamic Centroid of Rotation
        public double? DCOR { get; set; }

        // Trajectory Data
        public List<BallTrajectoryPointDto> BallTrajectoryPoints { get; set; }

        /// <summary>
        /// Both trajectory lists are null unless assigned, and their lengths are independent of
        /// each other.
        /// </summary>
        public List<ClubTrajectoryPointDto> ClubTrajectoryPoints { get; set; }
    }
}
