/*
 * Castle ActiveRecord entity that stores one sampled ball position, with X, Y, Z and a time value,
 * as a row of the BallTrajectoryPoint table. DBStrokeData uses the copy constructor to turn any
 * IBallTrajectoryPoint into this type while importing a stroke.
 */
using System;
using Castle.ActiveRecord;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor
{
    [ActiveRecord("BallTrajectoryPoint", Lazy = true)]
    public class DBBallTrajectoryPoint : ActiveRecordBase<LaunchMonitorData>, IBallTrajectoryPoint
    {
        public DBBallTrajectoryPoint()
        {
            
        }

        /// <summary>
        /// Copies time and coordinates from any IBallTrajectoryPoint; a null source leaves a point
        /// with all values zero. StrokeData is not copied, so the point is linked only through the
        /// owning stroke's collection.
        /// </summary>
        public DBBallTrajectoryPoint(IBallTrajectoryPoint point)
        {
            if(point == null)
                return;

            Time = point.Time;
            X = point.X;
            Y = point.Y;
            Z = point.Z;
        }

        [PrimaryKey(PrimaryKeyType.Identity, Column = "BallTrajectoryPointID")]
        public virtual int id { get; set; }

        /// <summary>
        /// Uses the same LaunchMonitorDataID column that DBStrokeData's HasMany uses as its key, so
        /// both mappings point at the same stroke row.
        /// </summary>
        [BelongsTo("LaunchMonitorDataID", Type = typeof(DBStrokeData), Cascade = CascadeEnum.SaveUpdate)]
        public virtual IStrokeData StrokeData { get; set; }

        [Property]
        public virtual double X { get; set; }
        [Property]
        public virtual double Y { get; set; }
        [Property]
        public virtual double Z { get; set; }
        [Property]
        public virtual double Time { get; set; }
    }
}
