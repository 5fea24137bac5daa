/*
 * Maps a launch monitor reading onto ActiveRecord tables. LaunchMonitorData takes its key from a
 * HardwareData row, and DBStrokeConditions takes its key from the LaunchMonitorData row. The
 * Import methods copy interface inputs into new persistent DB objects. The StrokeConditions and
 * StrokeData setters write the back-reference on those DB objects, so both sides of each
 * one-to-one link point at each other before saving. Clear resets values in place rather than
 * replacing the child objects.
 */
using System;
using Castle.ActiveRecord;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor
{
    [ActiveRecord(Lazy = true)]
    public class LaunchMonitorData : ActiveRecordBase<LaunchMonitorData>, ILaunchMonitorData
    {
        private IStrokeConditions _strokeConditions;
        private IStrokeData _strokeData;
        public LaunchMonitorData() {}

        /// <summary>
        /// Only the stroke conditions are set; StrokeData stays null until another Import call
        /// supplies it.
        /// </summary>
        public LaunchMonitorData(IStrokeConditions strokeConditions)
        {
            Import(strokeConditions);
        }

        public LaunchMonitorData(ILaunchMonitorData data) : this()
        {
            Import(data);
        }

        /// <summary>
        /// The value comes from the associated HardwareData rather than being generated for this
        /// row.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "HardwareDataID")]
        public virtual int id { get; set; }

        [OneToOne]
        public virtual HardwareData HardwareData { get; set; }

        [Property]
        public virtual TimeSpan ImpactTime { get; set; }

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(DBStrokeConditions))]
        public virtual IStrokeConditions StrokeConditions
        {
            get { return _strokeConditions; }
            set
            {
                _strokeConditions = value;
                // Only a DBStrokeConditions can carry the back-reference; any other implementation
                // is stored without one.
                if (_strokeConditions is DBStrokeConditions)
                {
                    (_strokeConditions as DBStrokeConditions).LaunchMonitorData = this;
                }
            }
        }

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(DBStrokeData))]
        public virtual IStrokeData StrokeData
        {
            get { return _strokeData; }
            set
            {
                _strokeData = value;
                // As with the conditions, only a DBStrokeData gets the back-reference to this
                // record.
                if (_strokeData is DBStrokeData)
                {
                    (_strokeData as DBStrokeData).LaunchMonitorData = this;
                }
            }
        }

        [Property("DeviceTypeEnum")]
        public virtual LaunchMonitorType DeviceType { get; set; }


        /// <summary>
        /// New child objects are built from the input, so the entity never holds the caller's
        /// instances. ImpactTime and HardwareData are left unchanged, and a null argument throws
        /// when its StrokeData is read.
        /// </summary>
        public virtual void Import(ILaunchMonitorData data)
        {
            StrokeData = new DBStrokeData(data.StrokeData);
            StrokeConditions = new DBStrokeConditions(data.StrokeConditions);
            DeviceType = data.DeviceType;
        }

        /// <summary>
        /// Children are cleared in place, so their rows are kept and updated rather than replaced;
        /// children that are not DB types are skipped.
        /// </summary>
        public virtual void Clear()
        {
            if (StrokeData is DBStrokeData)
            {
                (StrokeData as DBStrokeData).Clear();
            }
            if (StrokeConditions is DBStrokeConditions)
            {
                (StrokeConditions as DBStrokeConditions).Clear();                
            }

            ImpactTime = TimeSpan.Zero;
        }

        public virtual void Import(IStrokeData data)
        {
            StrokeData = new DBStrokeData(data);
        }

        public virtual void Import(IStrokeConditions conditions)
        {
            StrokeConditions = new DBStrokeConditions(conditions);
        }
    }

    [ActiveRecord("StrokeConditions", Lazy = true)]
    public class DBStrokeConditions : ActiveRecordBase<DBStrokeConditions>, IStrokeConditions
    {
        /// <summary>
        /// New conditions default to 0 and "N/A", while Clear uses 0 and empty strings, so a
        /// cleared record differs from a fresh one.
        /// </summary>
        public DBStrokeConditions()
        {
            PlayerID = 0;
            PlayerName = "N/A";
            CourseName = "N/A";
            Hole = 0;
            BallName = "N/A";
            ClubName = "N/A";
        }

        public DBStrokeConditions(IStrokeConditions conditions) : this()
        {
            // A null argument leaves the defaults set by the parameterless constructor.
            if (conditions != null)
            {
                PlayerID = conditions.PlayerID;
                PlayerName = conditions.PlayerName;
                CourseName = conditions.CourseName;
                Hole = conditions.Hole;
                BallName = conditions.BallName;
                ClubName = conditions.ClubName;
            }
        }


        [PrimaryKey(PrimaryKeyType.Foreign, "LaunchMonitorDataID")]
        public virtual int id { get; set; }

        [OneToOne]
        public virtual LaunchMonitorData LaunchMonitorData { get; set; }


        [Property]
        public virtual string PlayerName { get; set; }

        [Property]
        public virtual uint? PlayerID { get; set; }

        [Property]
        public virtual string CourseName { get; set; }

        [Property]
        public virtual uint? Hole { get; set; }

        [Property]
        public virtual string BallName { get; set; }

        [Property]
        public virtual string ClubName { get; set; }

        public virtual void Clear()
        {
            PlayerID = 0;
            PlayerName = "";
            CourseName = "";
            Hole = 0;
            BallName = "";
            ClubName = "";
        }
    }
}
