/*
 * Stores one distortion coefficient of a LensIntrinsicsCorrection as a double with its list
 * position.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("LensIntrinsicsCorrectionDistortionCoefficients", Lazy = true)]
    public class LensIntrinsicsCorrectionDistortionCoefficients : EntityBaseClass
    {
        [PrimaryKey(PrimaryKeyType.Identity, "DistortionCoefficientID")]
        public override int id { get; set; }

        [BelongsTo("LensIntrinsicsCorrectionID")]
        public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

        /// <summary>
        /// Zero-based position in the parent's DistortionCoefficients list; the parent takes its
        /// ordering from this column.
        /// </summary>
        [Property]
        public virtual int ListIndex { get; set; }

        [Property]
        public virtual double Value { get; set; }
    }
}
