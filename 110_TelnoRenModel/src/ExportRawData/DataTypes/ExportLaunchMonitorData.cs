/*
 * Carries one shot's launch-monitor readings as a device label plus nullable measurements, so a
 * value a device does not report can stay null. An instance can be built empty and filled property
 * by property, or filled at once through the full constructor. Nothing here validates, converts or
 * derives any value.
 */
namespace TelnoRen.Model.ExportRawData.DataTypes
{
    public class ExportLaunchMonitorData
    {
        /// <summary>
        /// Leaves DeviceType and every measurement null, so an instance can be filled later through
        /// the setters, for example with an object initializer.
        /// </summary>
        public ExportLaunchMonitorData()
        {
        }
        /// <summary>
        /// Copies each argument into the property with the matching name, one to one, with no range
        /// checks; passing null for a reading marks it as not available.
        /// </summary>
        public ExportLaunchMonitorData(
            string deviceType,
            double? clubSpeed,
            double? ballSpeed,
            double? smashFactor,
            double? ballHorizontalAngle,
            double? ballVerticalAngle,
            double? dynamicLoft,
            double? faceAngle,
            double? spinRate,
            double? spinAxisHorizontal,
            double? spinAxisVertical,
            double? clubPath,
            double? attackAngle,
            double? swingPlaneHorizontal,
            double? swingPlaneVertical,
            double? airTime,
            double? carryDistance,
            double? carrySideDistance,
            double? distanceWithRoll)
        {
            DeviceType = deviceType;
            ClubSpeed = clubSpeed;
            BallSpeed = ballSpeed;
            SmashFactor = smashFactor;
            BallHorizontalAngle = ballHorizontalAngle;
            BallVerticalAngle = ballVerticalAngle;
            DynamicLoft = dynamicLoft;
            FaceAngle = faceAngle;
            SpinRate = spinRate;
            SpinAxisHorizontal = spinAxisHorizontal;
            SpinAxisVertical = spinAxisVertical;
            ClubPath = clubPath;
            AttackAngle = attackAngle;
            SwingPlaneHorizontal = swingPlaneHorizontal;
            SwingPlaneVertical = swingPlaneVertical;
            AirTime = airTime;
            CarryDistance = carryDistance;
            CarrySideDistance = carrySideDistance;
            DistanceWithRoll = distanceWithRoll;
        }

        public string DeviceType { get; set; }
        public double? ClubSpeed { get; set; }
        public double? BallSpeed { get; set; }
        /// <summary>
        /// Kept as supplied rather than computed from BallSpeed and ClubSpeed, so it can disagree
        /// with them or be set while either of them is null.
        /// </summary>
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

        public double? AirTime { get; set; }

        public double? CarryDistance { get; set; }

        public double? CarrySideDistance { get; set; }

        public double? DistanceWithRoll { get; set; }
    }
}
