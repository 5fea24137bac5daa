/*
 * Holds lens correction values for one VideoClip as two ordered lists of doubles, camera matrix
 * entries and distortion coefficients. Each entry is stored as a child row with a position column,
 * and this row shares its primary key with the clip.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("LensIntrinsicsCorrection", Lazy = true)]
    public class LensIntrinsicsCorrection : EntityBaseClass
    {
        /// <summary>
        /// The Foreign generator takes the id from VideoClip, which must be assigned before saving.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "LensIntrinsicsCorrectionID")]
        public override int id { get; set; }

        [OneToOne(MapType = typeof(VideoClip), Cascade = CascadeEnum.SaveUpdate)]
        public virtual VideoClip VideoClip { get; set; }

        /// <summary>
        /// A List relation indexed by ListIndex. Because the list is inverse, each child's own
        /// ListIndex property supplies the stored position, so the third entry should carry
        /// ListIndex 2.
        /// </summary>
        [HasMany(typeof(LensIntrinsicsCorrectionCameraMatrix),
            ColumnKey = "LensIntrinsicsCorrectionID",
            RelationType = RelationType.List,
            Index = "ListIndex",
            Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
            Lazy = true,
            Inverse = true)]
        public virtual IList<LensIntrinsicsCorrectionCameraMatrix> CameraMatrix { get; set; }
            = new List<LensIntrinsicsCorrectionCameraMatrix>();

        [HasMany(typeof(LensIntrinsicsCorrectionDistortionCoefficients),
            ColumnKey = "LensIntrinsicsCorrectionID",
            RelationType = RelationType.List,
            Index = "ListIndex",
            Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
            Lazy = true,
            Inverse = true)]
        public virtual IList<LensIntrinsicsCorrectionDistortionCoefficients> DistortionCoefficients { get; set; }
            = new List<LensIntrinsicsCorrectionDistortionCoefficients>();
    }
}
