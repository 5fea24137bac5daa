/*
 * Root record for one launch monitor shot, keyed by its HardwareData id. It links the device type,
 * impact time, stroke conditions and stroke data, and holds the paths of the ball and club
 * trajectory files.
 */
using MelraLin.DomainModel.Collect.LaunchMonitor;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors
{
    public class LaunchMonitorData
    {
        /// <summary>
        /// Unmapped alias that passes values straight to BallTrajectoryFilePath, the stored column.
        /// </summary>
        [NotMapped]
        public virtual string BallTrajectoryFilePathAbsolute
        {
            get => BallTrajectoryFilePath;
            set => BallTrajectoryFilePath = value;
        }

        [NotMapped]
        public virtual string ClubTrajectoryFilePathAbsolute
        {
            get => ClubTrajectoryFilePath;
            set => ClubTrajectoryFilePath = value;
        }

        public virtual LaunchMonitorTypeEnum DeviceType { get; set; }

        /// <summary>
        /// The nullable key is shared with HardwareData, so there is at most one launch monitor row
        /// per hardware record.
        /// </summary>
        [Key]
        public virtual int? HardwareDataId { get; set; }

        [ForeignKey(nameof(HardwareDataId))]
        public virtual HardwareData HardwareData { get; set; }

        public virtual TimeSpan ImpactTime { get; set; }
        public virtual StrokeConditions StrokeConditions { get; set; }
        public virtual StrokeData StrokeData { get; set; }

        public virtual string BallTrajectoryFilePath { get; set; }

        public virtual string ClubTrajectoryFilePath { get; set; }
    }
}
