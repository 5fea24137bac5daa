namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor
{
    using Castle.ActiveRecord;

    /// <summary>
    /// A component of DBStrokeData, stored in columns prefixed with LaunchData.
    /// </summary>
    public class DBLaunchData
    {
        public DBLaunchData()
        { }

        /// <summary>
        /// Only the core launch values are zeroed. DCOR, the spin magnitudes, SidespinMod and
        /// ImpactElevation keep their previous values.
        /// </summary>
        public virtual void Clear()
        {
            ClubSpeed = 0;
            BallSpeed = 0;
            SmashFactor = 0;

            BallHorizontalAngle = 0;
            BallVerticalAngle = 0;

            DynamicLoft = 0;
            FaceAngle = 0;

            SpinRate = 0;
            SpinAxisHorizontal = 0;
            SpinAxisVertical = 0;

            ClubPath = 0;
            AttackAngle = 0;

            SwingPlaneHorizontal = 0;
            SwingPlaneVertical = 0;
        }

        /// <summary>
        /// Club head speed, measured in metres per second (m/s).
        /// </summary>
        [Property]
        public virtual double? ClubSpeed { get; set; }
        
        /// <summary>
        /// Ball speed, measured in metres per second (m/s).
        /// </summary>
        [Property]
        public virtual double? BallSpeed { get; set; }
        
        /// <summary>
        /// Ratio of ball speed to club speed.
        /// </summary>
        [Property]
        public virtual double? SmashFactor { get; set; }

        /// <summary>
        /// Ball horizontal angle, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? BallHorizontalAngle { get; set; }
        
        /// <summary>
        /// Ball vertical angle, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? BallVerticalAngle { get; set; }
        
        /// <summary>
        /// Dynamic club loft, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? DynamicLoft { get; set; }
        
        /// <summary>
        /// Club face angle, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? FaceAngle { get; set; }

        /// <summary>
        /// Ball spin rate, measured in revolutions per minute (RPM).
        /// </summary>
        [Property]
        public virtual double? SpinRate { get; set; }

        /// <summary>
        /// Ball horizontal spin angle, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? SpinAxisHorizontal { get; set; }
        
        /// <summary>
        /// Ball vertical spin angle, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? SpinAxisVertical { get; set; }

        /// <summary>
        /// Club head horizontal path, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? ClubPath { get; set; }
        
        /// <summary>
        /// Club head attack angle, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? AttackAngle { get; set; }

        /// <summary>
        /// Club head horizontal swing plane, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? SwingPlaneHorizontal { get; set; }
        
        /// <summary>
        /// Club head vertical swing plane, measured in degrees (°).
        /// </summary>
        [Property]
        public virtual double? SwingPlaneVertical { get; set; }

        /// <summary>
        /// Distance-based Coefficient of Restitution (distanceCOR). 
        /// </summary>
        /// <remarks>
        /// This is a dimensionless unit
        /// </remarks>
        [Property]
        public virtual double? DCOR { get; set; }

        /// <summary>
        /// Spin Vectors: Magnitude of backspin due to rotation of face normal as a factor of speed.
        /// </summary>
        /// <remarks>
        /// This is a dimensionless unit
        /// </remarks>
        [Property]
        public virtual double? BackspinMagnitude { get; set; }

        /// <summary>
        /// Spin Vectors: Magnitude of sidespin due to rotation of face normal as a factor of speed.
        /// </summary>
        /// <remarks>
        /// This is a dimensionless unit
        /// </remarks>
        [Property]
        public virtual double? SidespinMagnitude { get; set; }

        /// <summary>
        /// Approximation provided by GaldaRio, which, along with SpinAxis, can be used to derive the other two spin components (backspin, sidespin). Dimensionless.
        /// </summary>
        /// <remarks>https://galdario.zendesk.com/hc/en-gb/articles/360005437054-SpinAxis-Sidespin-Backspin-Comprehensive-Guide#h_01HBAHPNHE7ZQYZV042QEV0H4H </remarks>
        [Property]
        [System.Obsolete("Use SidespinMagnitude instead. Mod is only an approximation and specific to GaldaRio.")]
        public virtual double? SidespinMod { get; set; }

        /// <summary>
        /// Height of ball impact on the club face, measured in millimetres (mm).
        /// </summary>
        /// <remarks>
        /// Unlike traditional measurements, SquareGrooves FaceImpactVertical uses an inverted representation where positive values indicate impact on the lower portion of the club face, while negative values indicate impact on the upper portion of the face. For example, SquareGrooves' 6mm impact represents a shot hit 6mm below the center of the club face.
        /// </remarks>
        [Property]
        public virtual double? ImpactElevation { get; set; }
    }
}
