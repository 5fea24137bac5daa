namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// Every reading is nullable, so a value the launch monitor did not report stays null instead
    /// of zero.
    /// </summary>
    public class LaunchData : ILaunchData
    {
        /// <summary>
        /// Gets or sets club speed in mph
        /// </summary>
        public double? ClubSpeed { get; set; }

        /// <summary>
        /// Gets or sets ball speed in mph
        /// </summary>
        public double? BallSpeed { get; set; }

        /// <summary>
        /// Gets or sets smash factor
        /// </summary>
        public double? SmashFactor { get; set; }

        /// <summary>
        /// Gets or sets ball horizontal angle in degrees
        /// </summary>
        public double? BallHorizontalAngle { get; set; }

        /// <summary>
        /// Gets or sets ball vertical angle in degrees
        /// </summary>
        public double? BallVerticalAngle { get; set; }

        /// <summary>
        /// Gets or sets dynamic loft in degrees
        /// </summary>
        public double? DynamicLoft { get; set; }

        /// <summary>
        /// Gets or sets face angle in degrees
        /// </summary>
        public double? FaceAngle { get; set; }

        /// <summary>
        /// Gets or sets spin rate in RPM
        /// </summary>
        public double? SpinRate { get; set; }

        /// <summary>
        /// Gets or sets horizontal angle in degrees
        /// </summary>
        public double? SpinAxisHorizontal { get; set; }

        /// <summary>
        /// Gets or sets vertical angle in degrees
        /// </summary>
        public double? SpinAxisVertical { get; set; }

        /// <summary>
        /// Gets or sets club path in degrees
        /// </summary>
        public double? ClubPath { get; set; }

        /// <summary>
        /// Gets or sets attack angle in degrees
        /// </summary>
        public double? AttackAngle { get; set; }

        /// <summary>
        /// Gets or sets swing plane horizontal angle
        /// </summary>
        public double? SwingPlaneHorizontal { get; set; }

        /// <summary>
        /// Gets or sets swing plane vertical angle in degrees
        /// </summary>
        public double? SwingPlaneVertical { get; set; }
    }
}
