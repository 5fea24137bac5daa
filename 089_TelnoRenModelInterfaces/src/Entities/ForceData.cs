/*
 * Records one force plate's data file for a HardwareData row. The file path is persisted relative
 * to EntityBaseClass.BaseDir, while code works with the full path in FilePath.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("ForceData", Lazy = true)]
    public class ForceData : EntityBaseClass
    {
        /// <summary>
        /// Not mapped; FilePathRaw is the column-backed view of this path.
        /// </summary>
        public virtual string? FilePath { get; set; }

        [Property("FilePath")]
        public virtual string FilePathRaw
        {
            // Stores the path relative to BaseDir when FilePath lies under it, and stores null for
            // a null path or one outside BaseDir; when FilePath is set, an unset BaseDir throws.
            get { return FilePath?.IsSubPathOf(BaseDir.FullName) == true ? FilePath.RelativeToDir(BaseDir) : null; }
            set
            {
                // Null and rooted values are kept as they are; a relative value such as
                // takes/f.csv is resolved against BaseDir.
                FilePath = value == null || Path.IsPathRooted(value) ? value : BaseDir.GetFilePath(value);
            }
        }

        [BelongsTo("HardwareDataID", Type = typeof(HardwareData), Cascade = CascadeEnum.SaveUpdate)]
        public virtual HardwareData? HardwareData { get; set; }

        [PrimaryKey(PrimaryKeyType.Identity, "ForceDataId", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        [Property]
        public virtual string? ForcePlateId { get; set; }

        [Property]
        public virtual string? LayoutDeviceId { get; set; }
    }
}
