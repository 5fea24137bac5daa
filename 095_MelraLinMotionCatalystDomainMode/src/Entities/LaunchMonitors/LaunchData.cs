/*
 * Owned value type holding ball and club launch measurements. Every value is nullable, so an
 * unmeasured field stays null rather than zero.
 */
using Microsoft.EntityFrameworkCore;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors
{
    [Owned]
    public class LaunchData
    {
        public double? ClubSpeed { get; set; }
        public double? BallSpeed { get; set; }
        /// <summary>
        /// Stored as given; nothing here derives it from BallSpeed and ClubSpeed, so it can
        /// disagree with them.
        /// </summary>
        public double? SmashFactor { get; set; }
        public double? BallHorizontalAngle { get; set; }
        public double? BallVerticalAngle { get; set; }
        public double? DynamicLoft { get; set; }
        public double? FaceAngle { get; set; }
        public double? SpinRate { get; set; }

        /// <summary>
        /// horizontal angle difference of spin-axis w.r.t. the direction of the launch
        /// </summary>
        public double? SpinAxisHorizontal { get; set; }

        /// <summary>
        /// vertical angle of the spin-axis of the launch
        /// </summary>
        public double? SpinAxisVertical { get; set; }

        public double? ClubPath { get; set; }

        public double? AttackAngle { get; set; }
        public double? SwingPlaneHorizontal { get; set; }
        public double? SwingPlaneVertical { get; set; }

        /// <summary>
        /// coefficient of restitution
        /// </summary>
        public double? DCOR { get; set; }
        public double? BackspinMagnitude { get; set; }
        public double? SidespinMagnitude { get; set; }

        /// <summary>
        /// Still mapped, so the column stays in the schema, and code that uses the property gets a
        /// compiler warning rather than an error.
        /// </summary>
        [Obsolete("Use SidespinMagnitude instead. Mod is only an approximation and specific to GaldaRio.")]
        public double? SidespinMod { get; set; }
        public double? ImpactElevation { get; set; }
    }
}
