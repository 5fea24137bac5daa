/*
 * Maps a motion capture row tied to hardware data and keeps its file path absolute in memory but
 * relative to BaseDir in the DataFilePath column.
 */
using Castle.ActiveRecord;
using MelraLin.DomainModel.Entities;
using MelraLin.Utils.Extensions;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord(Lazy = true)]
public class MotionCapture : EntityBaseClass
{
    [PrimaryKey(PrimaryKeyType.Identity, "MotionCaptureID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [BelongsTo("HardwareDataID", Type = typeof(HardwareData), Cascade = CascadeEnum.SaveUpdate)]
    public virtual HardwareData HardwareData { get; set; }

    public virtual string? DataFilePath { get; set; }

    [Property("DataFilePath")]
    public virtual string? DataFilePathRaw
    {
        // A path outside BaseDir yields null here, so it is stored as null.
        get => DataFilePath?.IsSubPathOf(BaseDir.FullName) == true ? DataFilePath.RelativeToDir(BaseDir) : null;
        set => DataFilePath = value == null || Path.IsPathRooted(value) ? value : BaseDir.GetFilePath(value);
    }
}
