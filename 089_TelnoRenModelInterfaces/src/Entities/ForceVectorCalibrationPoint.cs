/*
 * Maps one calibration point's X and Y coordinates and links back to its owning
 * ForceVectorCalibration. Setting either coordinate raises PropertyChanged through the base
 * SetValue helper when the value changes.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("ForceVectorCalibrationPoint", Lazy = true)]
    public class ForceVectorCalibrationPoint : EntityBaseClass
    {
        private float _pointX;
        private float _pointY;

        public ForceVectorCalibrationPoint()
        {
        }

        /// <summary>
        /// Writes the backing fields directly, so building a point from a PointF raises no
        /// PropertyChanged.
        /// </summary>
        public ForceVectorCalibrationPoint(PointF point)
        {
            _pointX = point.X;
            _pointY = point.Y;
        }

        [PrimaryKey(PrimaryKeyType.Identity, "CalibrationPointID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        /// <summary>
        /// Gets or sets the x.
        /// </summary>
        [Property]
        public virtual float PointX
        {
            get => _pointX;
            // SetValue raises the event only when EqualityComparer<float>.Default finds a
            // difference, so setting 2.5 over 2.5 is silent, and NaN over NaN also counts as
            // equal.
            set => this.SetValue(ref _pointX, value);
        }

        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        [Property]
        public virtual float PointY
        {
            get => _pointY;
            set => this.SetValue(ref _pointY, value);
        }

        /// <summary>
        /// This reference owns the CalibrationID column, because the parent's Points collection is
        /// inverse.
        /// </summary>
        [BelongsTo("CalibrationID", Type = typeof(ForceVectorCalibration), Cascade = CascadeEnum.SaveUpdate)]
        public virtual ForceVectorCalibration Calibration { get; set; }
    }
}
