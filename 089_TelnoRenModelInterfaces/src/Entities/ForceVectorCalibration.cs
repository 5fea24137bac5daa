/*
 * Stores an origin point and a set of calibration points for one VideoClip, and shares that clip's
 * primary key.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("ForceVectorCalibration", Lazy = true)]
    public class ForceVectorCalibration : EntityBaseClass
    {
        /// <summary>
        /// Because the relation is inverse, each point's Calibration reference writes the
        /// CalibrationID column, so a point added here must also have Calibration set; a point
        /// removed from the set is deleted.
        /// </summary>
        [HasMany(typeof(ForceVectorCalibrationPoint), ColumnKey = "CalibrationID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<ForceVectorCalibrationPoint> Points { get; set; } = new List<ForceVectorCalibrationPoint>();

        public ForceVectorCalibration()
        {
        }

        /// <summary>
        /// The Foreign generator takes the id from the one-to-one VideoClip, so VideoClip must be
        /// assigned before saving.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "CalibrationID")]
        public override int id { get; set; }

        [OneToOne(MapType = typeof(VideoClip), Cascade = CascadeEnum.SaveUpdate)]
        public virtual VideoClip VideoClip { get; set; }

        [Property]
        public virtual float OriginX { get; set; }

        [Property]
        public virtual float OriginY { get; set; }

        [Property]
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// Prints the origin, the update time and only the id of the linked clip.
        /// </summary>
        public override string ToString()
        {
            var str = new System.Text.StringBuilder();

            str.AppendLine(" --- ForceVectorCalibration object ---");
            str.AppendLine($"Id: {id}");
            str.AppendLine($"Origin: X {OriginX} / Y {OriginY}");
            str.AppendLine($"Last Update: {LastUpdate}");
            str.AppendLine($"Video Clip: {VideoClip.id}");

            return str.ToString();
        }
    }
}
