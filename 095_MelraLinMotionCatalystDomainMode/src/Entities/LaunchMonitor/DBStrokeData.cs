/*
 * Stores the stroke results for one LaunchMonitorData record in the StrokeData table. It embeds
 * three landing sets and one launch set as column groups whose names carry the given prefixes. Its
 * key is shared with the owning LaunchMonitorData, whose StrokeData setter fills in the back
 * reference below.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor
{
    using MelraLin.DomainModel.Collect.LaunchMonitor;
    using MelraLin.MotionCatalyst.DomainModel.Utils;
    using Castle.ActiveRecord;

    [ActiveRecord("StrokeData")]
    public class DBStrokeData : EntityBaseClass
    {
        /// <summary>
        /// Every nested part is created up front, so callers can set landing or launch fields
        /// straight after construction.
        /// </summary>
        public DBStrokeData()
        {
            this.LandingFlatImpact = new DBLandingData();
            this.LandingLastMeasured = new DBLandingData();
            this.LandingTotal = new DBLandingData();
            this.LaunchData = new DBLaunchData();
        }

        /// <summary>
        /// The key is not generated; it is taken from the linked LaunchMonitorData, so the two rows
        /// share one id.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "LaunchMonitorDataID")]
        public override int id { get; set; }

        [Nested(ColumnPrefix = "LandingFlatImpact", MapType = typeof(DBLandingData))]
        public virtual DBLandingData LandingFlatImpact { get; set; }

        [Nested(ColumnPrefix = "LandingLastMeasured", MapType = typeof(DBLandingData))]
        public virtual DBLandingData LandingLastMeasured { get; set; }

        [Nested(ColumnPrefix = "LandingTotal", MapType = typeof(DBLandingData))]
        public virtual DBLandingData LandingTotal { get; set; }

        [Nested(ColumnPrefix = "LaunchData", MapType = typeof(DBLaunchData))]
        public virtual DBLaunchData LaunchData { get; set; }

        [OneToOne]
        public virtual LaunchMonitorData LaunchMonitorData { get; set; }
    }
}
