/*
 * Maps a pressure pad recording that belongs to hardware data, with pad and layout device
 * identifiers, keeping its file path absolute in memory and relative to BaseDir in the FilePath
 * column.
 */
using Castle.ActiveRecord;
using MelraLin.DomainModel.Entities;
using MelraLin.Utils.Extensions;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("PressureData", Lazy = true)]
public class PressureData : EntityBaseClass
{
    public virtual string? FilePath { get; set; }
    
    [Property("FilePath")]
    public virtual string? FilePathRaw
    {
        get => FilePath?.IsSubPathOf(BaseDir.FullName) == true ? FilePath.RelativeToDir(BaseDir) : null;
        // Rooted values are kept as given; a relative value, as read from the column, is resolved
        // to a full path under BaseDir.
        set => FilePath = value == null || Path.IsPathRooted(value) ? value : BaseDir.GetFilePath(value);
    }

    [BelongsTo("HardwareDataID", Type = typeof(HardwareData), Cascade = CascadeEnum.SaveUpdate)]
    public virtual HardwareData HardwareData { get; set; }

    [PrimaryKey(PrimaryKeyType.Identity, "PressureDataID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [Property]
    public virtual string? PressurePadId { get; set; }

    [Property]
    public virtual string? LayoutDeviceId { get; set; }
}
