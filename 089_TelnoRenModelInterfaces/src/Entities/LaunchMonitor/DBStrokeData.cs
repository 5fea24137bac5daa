/*
 * ActiveRecord entity that stores one collected stroke in the StrokeData table. Launch data and
 * three landing data sets are flattened into the same row as nested column groups. Its key is
 * shared with the owning LaunchMonitorData through a one-to-one link.
 */
using Castle.ActiveRecord;

using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.Interfaces.Entities.LaunchMonitor;

[ActiveRecord("StrokeData")]
public class DBStrokeData : EntityBaseClass
{
    /// <summary>
    /// Fills all four nested parts, so a new instance never starts with a null part.
    /// </summary>
    public DBStrokeData()
    {
        LandingFlatImpact = new DBLandingData();
        LandingLastMeasured = new DBLandingData();
        LandingTotal = new DBLandingData();
        LaunchData = new DBLaunchData();
    }

    /// <summary>
    /// Chains to this() and then replaces every part with a copy built from the collected data. A
    /// null argument throws before any part is read.
    /// </summary>
    public DBStrokeData(StrokeData data)
        : this()
    {
        ArgumentNullException.ThrowIfNull(data);

        LaunchData = new DBLaunchData(data.LaunchData);
        LandingLastMeasured = new DBLandingData(data.LandingLastMeasured);
        LandingFlatImpact = new DBLandingData(data.LandingFlatImpact);
        LandingTotal = new DBLandingData(data.LandingTotal);
    }

    /// <summary>
    /// A Foreign key takes its value from the one-to-one LaunchMonitorData, so the owner must be
    /// set before saving.
    /// </summary>
    [PrimaryKey(PrimaryKeyType.Foreign, "LaunchMonitorDataID")]
    public override int id { get; set; }

    /// <summary>
    /// Each ColumnPrefix keeps the three DBLandingData column sets apart within the one table.
    /// </summary>
    [Nested(MapType = typeof(DBLandingData), ColumnPrefix = "LandingFlatImpact")]
    public virtual DBLandingData LandingFlatImpact { get; set; }

    [Nested(MapType = typeof(DBLandingData), ColumnPrefix = "LandingLastMeasured")]
    public virtual DBLandingData LandingLastMeasured { get; set; }

    [Nested(MapType = typeof(DBLandingData), ColumnPrefix = "LandingTotal")]
    public virtual DBLandingData LandingTotal { get; set; }

    [Nested(MapType = typeof(DBLaunchData), ColumnPrefix = "LaunchData")]
    public virtual DBLaunchData LaunchData { get; set; }

    [OneToOne]
    public virtual LaunchMonitorData? LaunchMonitorData { get; set; }
}
