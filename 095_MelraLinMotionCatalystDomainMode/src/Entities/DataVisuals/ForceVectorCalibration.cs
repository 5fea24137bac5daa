/*
 * Models a per-clip force vector calibration, with an origin, a rotation and an update time, plus
 * a collection of points. Each point row refers back to its calibration through CalibrationId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals
{
    public class ForceVectorCalibration
    {
        /// <summary>
        /// The key doubles as the foreign key to VideoClip, so each clip has at most one
        /// calibration and the calibration's Id equals the clip's Id.
        /// </summary>
        [Key]
        [ForeignKey(nameof(VideoClip))]
        public int Id { get; set; }
        public virtual VideoClip VideoClip { get; set; }

        public float OriginX { get; set; }
        public float OriginY { get; set; }
        public DateTime LastUpdate { get; set; }
        public int VideoRotation { get; set; }

        /// <summary>
        /// Pairs this collection with the point's Calibration navigation, so both sides describe
        /// one relationship.
        /// </summary>
        [InverseProperty(nameof(ForceVectorCalibrationPoint.Calibration))]
        public virtual ICollection<ForceVectorCalibrationPoint> Points { get; set; } = new List<ForceVectorCalibrationPoint>();
    }

    public class ForceVectorCalibrationPoint
    {
        public ForceVectorCalibrationPoint()
        {
        }

        /// <summary>
        /// Copies only X and Y; CalibrationId stays 0 until the point is attached to a calibration.
        /// </summary>
        public ForceVectorCalibrationPoint(PointF point)
        {
            this.PointX = point.X;
            this.PointY = point.Y;
        }

        [Key]
        public int Id { get; set; }

        public float PointX { get; set; }
        public float PointY { get; set; }

        public int CalibrationId { get; set; }

        [ForeignKey(nameof(CalibrationId))]
        public virtual ForceVectorCalibration Calibration { get; set; }
    }
}
