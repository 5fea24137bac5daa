/*
 * ActiveRecord entity that stores one stroke: launch values, three landing records, and ball and
 * club trajectory points. It shares its primary key with a LaunchMonitorData record. The launch
 * and landing objects are nested components, so their fields become prefixed columns of the
 * StrokeData table. Trajectory points are child rows keyed by LaunchMonitorDataID. Import converts
 * any IStrokeData implementation into these DB types, and Clear resets the values while keeping
 * the same objects.
 */
using System;
using System.Collections.Generic;
using Castle.ActiveRecord;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor
{
    [ActiveRecord("StrokeData", Lazy = true)]
    public class DBStrokeData : ActiveRecordBase<LaunchMonitorData>, IStrokeData
    {
        #region member variables

        /// <summary>
        /// The collections start out empty so points can be added to a new stroke before it is
        /// saved; the public setters let the persistence layer assign its own collection when the
        /// entity is loaded.
        /// </summary>
        private IList<IBallTrajectoryPoint> _ballTrajectoryPoints = new TransientThreadSafeListCollection<IBallTrajectoryPoint>();
        private IList<IClubTrajectoryPoint> _clubTrajectoryPoints = new TransientThreadSafeListCollection<IClubTrajectoryPoint>();

        #endregion

        #region constructors

        /// <summary>
        /// Creates empty components so a new stroke never has null launch or landing data.
        /// </summary>
        public DBStrokeData()
        {
            LandingFlatImpact = new DBLandingData();
            LandingLastMeasured = new DBLandingData();
            LandingTotal = new DBLandingData();
            
            LaunchData = new DBLaunchData();
        }

        /// <summary>
        /// On null data Import returns at once, so the launch and landing properties stay null
        /// here, unlike with the default constructor.
        /// </summary>
        public DBStrokeData(IStrokeData data)
        {
            Import(data);
        }

        #endregion

        #region properties

        /// <summary>
        /// Foreign key generation takes the id from the one-to-one LaunchMonitorData, so this row's
        /// id equals that record's id.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, Column = "LaunchMonitorDataID")]
        public virtual int id { get; set; }

        [OneToOne]
        public virtual LaunchMonitorData LaunchMonitorData { get; set; }

        /// <summary>
        /// The DBLaunchData fields are stored as columns of this table, each prefixed with
        /// "LaunchData"; the three landing properties work the same way with their own prefixes.
        /// </summary>
        [Nested(MapType = typeof(DBLaunchData), ColumnPrefix = "LaunchData")]
        public virtual ILaunchData LaunchData { get; set; }

        [Nested(MapType = typeof(DBLandingData), ColumnPrefix = "LandingLastMeasured")]
        public virtual ILandingData LandingLastMeasured { get; set; }

        [Nested(MapType = typeof(DBLandingData), ColumnPrefix = "LandingFlatImpact")]
        public virtual ILandingData LandingFlatImpact { get; set; }

        [Nested(MapType = typeof(DBLandingData), ColumnPrefix = "LandingTotal")]
        public virtual ILandingData LandingTotal { get; set; }


        /// <summary>
        /// Inverse = false means this side writes LaunchMonitorDataID on the point rows.
        /// AllDeleteOrphan deletes points that are removed from the list when the stroke is saved.
        /// BatchSize 500 loads the lazy collections in batches.
        /// </summary>
        [HasMany(typeof(DBBallTrajectoryPoint), RelationType.Bag, ColumnKey = "LaunchMonitorDataID", Lazy = true, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, CollectionType = typeof(ListCollectionFactory<IBallTrajectoryPoint>), BatchSize = 500, Inverse = false)]
        public virtual IList<IBallTrajectoryPoint> BallTrajectoryPoints
        {
            get { return _ballTrajectoryPoints; }
            set { _ballTrajectoryPoints = value; }
        }

        [HasMany(typeof(DBClubTrajectoryPoint), RelationType.Bag, ColumnKey = "LaunchMonitorDataID", Lazy = true, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, CollectionType = typeof(ListCollectionFactory<IClubTrajectoryPoint>), BatchSize = 500, Inverse = false)]
        public virtual IList<IClubTrajectoryPoint> ClubTrajectoryPoints
        {
            get { return _clubTrajectoryPoints; }
            set { _clubTrajectoryPoints = value; }
        }

        #endregion

        /// <summary>
        /// Replaces each component with a new DB copy of the source's component. Trajectory points
        /// are converted one by one and appended after any points already in the lists; existing
        /// points are not removed first.
        /// </summary>
        public virtual void Import(IStrokeData data)
        {
            if(data == null)
                return;

            LaunchData = new DBLaunchData(data.LaunchData);
            LandingLastMeasured = new DBLandingData(data.LandingLastMeasured);
            LandingFlatImpact = new DBLandingData(data.LandingFlatImpact);
            LandingTotal= new DBLandingData(data.LandingTotal);

            if (data.BallTrajectoryPoints == null)
                BallTrajectoryPoints = null;
            else
            {
                foreach (var point in data.BallTrajectoryPoints)
                {
                    BallTrajectoryPoints.Add(new DBBallTrajectoryPoint(point));
                }
            }

            // When the source has no club points, the list is replaced with an empty plain List
            // rather than the thread-safe collection.
            if (data.ClubTrajectoryPoints == null)
                ClubTrajectoryPoints = new List<IClubTrajectoryPoint>();
            else
            {
                foreach (var point in data.ClubTrajectoryPoints)
                {
                    ClubTrajectoryPoints.Add(new DBClubTrajectoryPoint(point));
                }
            }
        }

        /// <summary>
        /// Resets values in place and only for components that are the DB types; other
        /// implementations are left as they are. With AllDeleteOrphan, points emptied from the
        /// lists are deleted on the next save.
        /// </summary>
        public virtual void Clear()
        {
            if (LaunchData is DBLaunchData)
                (LaunchData as DBLaunchData).Clear();
            if (LandingLastMeasured is DBLandingData)
                (LandingLastMeasured as DBLandingData).Clear();
            if (LandingFlatImpact is DBLandingData)
                (LandingFlatImpact as DBLandingData).Clear();
            if (LandingTotal is DBLandingData)
                (LandingTotal as DBLandingData).Clear();

            if (BallTrajectoryPoints != null)
                BallTrajectoryPoints.Clear();

            if (ClubTrajectoryPoints != null)
                ClubTrajectoryPoints.Clear();
        }
    }
}
