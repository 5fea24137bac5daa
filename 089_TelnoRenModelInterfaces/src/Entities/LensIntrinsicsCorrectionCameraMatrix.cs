/*
 * Stores one camera matrix entry of a LensIntrinsicsCorrection as a double with its list position.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("LensIntrinsicsCorrectionCameraMatrix", Lazy = true)]
    public class LensIntrinsicsCorrectionCameraMatrix : EntityBaseClass
    {
        [PrimaryKey(PrimaryKeyType.Identity, "CameraMatrixID")]
        public override int id { get; set; }

        [BelongsTo("LensIntrinsicsCorrectionID")]
        public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

        /// <summary>
        /// Zero-based position in the parent's CameraMatrix list; the parent takes its ordering
        /// from this column.
        /// </summary>
        [Property]
        public virtual int ListIndex { get; set; }

        [Property]
        public virtual double Value { get; set; }
    }
}
