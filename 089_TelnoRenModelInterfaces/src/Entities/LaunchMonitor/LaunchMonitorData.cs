/*
 * ActiveRecord entity holding launch-monitor results for one hardware data record: device type,
 * impact time and trajectory file paths. It owns optional stroke conditions and stroke data
 * through one-to-one links that cascade on save and update, and each setter writes the back
 * reference. Trajectory paths are persisted through Raw properties, which store paths relative to
 * BaseDir.
 */
using Castle.ActiveRecord;

using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces.Entities.LaunchMonitor;

/// <summary>
/// Lazy loading relies on proxies that override members, which is why the mapped properties are
/// virtual.
/// </summary>
[ActiveRecord(Lazy = true)]
public class LaunchMonitorData : EntityBaseClass
{
    private DBStrokeConditions? _strokeConditions;
    private DBStrokeData? _strokeData;

    public LaunchMonitorData()
    { }

    /// <summary>
    /// Not mapped itself; it is persisted through BallTrajectoryFilePathRaw under this column name.
    /// </summary>
    public virtual string? BallTrajectoryFilePath { get; set; }

    public virtual string? ClubTrajectoryFilePath { get; set; }

    [Property("DeviceTypeEnum")]
    public virtual LaunchMonitorTypeEnum DeviceType { get; set; }

    [OneToOne]
    public virtual HardwareData? HardwareData { get; set; }

    /// <summary>
    /// DBStrokeData reuses this identity value as its own foreign primary key.
    /// </summary>
    [PrimaryKey(PrimaryKeyType.Identity, "HardwareDataID")]
    public override int id { get; set; }

    [Property]
    public virtual TimeSpan ImpactTime { get; set; }

    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(DBStrokeConditions))]
    public virtual DBStrokeConditions? StrokeConditions
    {
        get => _strokeConditions;
        // Setting the back reference keeps both sides of the pair in step, so the cascade saves a
        // child that points at this record. Assigning null clears only this side.
        set
        {
            _strokeConditions = value;

            if (value is not null)
                value.LaunchMonitorData = this;
        }
    }

    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(DBStrokeData))]
    public virtual DBStrokeData? StrokeData
    {
        get => _strokeData;
        set
        {
            _strokeData = value;

            if (value is not null)
                value.LaunchMonitorData = this;
        }
    }

    [Property(nameof(BallTrajectoryFilePath))]
    public virtual string? BallTrajectoryFilePathRaw
    {
        // Stored as a path relative to BaseDir. A path outside BaseDir, or no path, is stored as
        // null.
        get => BallTrajectoryFilePath?.IsSubPathOf(BaseDir.FullName) is true
            ? BallTrajectoryFilePath.RelativeToDir(BaseDir)
            : null;

        // A null or rooted value is kept as is. A relative value from the database is resolved
        // against BaseDir through GetFilePath.
        set => BallTrajectoryFilePath = value is null || Path.IsPathRooted(value)
            ? value
            : BaseDir.GetFilePath(value);
    }

    [Property(nameof(ClubTrajectoryFilePath))]
    public virtual string? ClubTrajectoryFilePathRaw
    {
        // Follows the same relative-storage rule as the ball path.
        get => ClubTrajectoryFilePath?.IsSubPathOf(BaseDir.FullName) is true
            ? ClubTrajectoryFilePath.RelativeToDir(BaseDir)
            : null;

        set => ClubTrajectoryFilePath = value is null || Path.IsPathRooted(value)
            ? value
            : BaseDir.GetFilePath(value);
    }
}
