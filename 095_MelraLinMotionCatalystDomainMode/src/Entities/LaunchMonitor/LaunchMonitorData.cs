/*
 * Represents one launch-monitor stroke, keyed by its HardwareData record and owning its stroke
 * conditions and stroke data through one-to-one links that cascade every operation. Assigning
 * either child through its setter also points the child back at this record, so both sides of the
 * shared-key link are set before saving. The two trajectory file paths are held in full in memory.
 * They are persisted only through the Raw properties, which store paths under BaseDir as relative
 * and resolve them again on load.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor
{
    using MelraLin.DomainModel.Collect.LaunchMonitor;
    using MelraLin.MotionCatalyst.DomainModel.Utils;
    using MelraLin.Utils.Extensions;

    using Castle.ActiveRecord;

    using System;

    using static System.IO.Path;

    /// <summary>
    /// Represents the data returned from a launch monitor stroke.
    /// </summary>
    [ActiveRecord(Lazy = true)]
    public class LaunchMonitorData : EntityBaseClass
    {
        public LaunchMonitorData()
        { }

        /// <summary>
        /// Not mapped itself; the Raw property carries this value to and from the column named
        /// after it.
        /// </summary>
        public virtual string BallTrajectoryFilePath { get; set; }
        public virtual string ClubTrajectoryFilePath { get; set; }

        [Property("DeviceTypeEnum")]
        public virtual LaunchMonitorTypeEnum DeviceType { get; set; }

        [OneToOne]         
        public virtual HardwareData HardwareData { get; set; }

        /// <summary>
        /// Shared primary key: the id comes from the linked HardwareData rather than from a
        /// generator.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "HardwareDataID")]
        public override int id { get; set; }

        [Property]
        public virtual TimeSpan ImpactTime { get; set; }

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(DBStrokeConditions))]
        public virtual DBStrokeConditions StrokeConditions
        {
            get => _strokeConditions;
            set
            {
                // Setting the back reference keeps the child's one-to-one side consistent;
                // assigning null leaves the previous child's link as it was.
                _strokeConditions = value;
                if (value != null)
                {
                    value.LaunchMonitorData = this;
                }
            }
        }
        private DBStrokeConditions _strokeConditions;

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(DBStrokeData))]
        public virtual DBStrokeData StrokeData
        {
            get => _strokeData;
            set
            {
                _strokeData = value;
                if (value != null)
                {
                    value.LaunchMonitorData = this;
                }
            }
        }
        private DBStrokeData _strokeData;

        [Property(nameof(BallTrajectoryFilePath))]
        public virtual string BallTrajectoryFilePathRaw
        {
            // Only files under BaseDir are stored, as relative paths, and others become null.
            get => BallTrajectoryFilePath?.IsSubPathOf(BaseDir.FullName) == true
                ? BallTrajectoryFilePath.RelativeToDir(BaseDir)
                : null;

            // A relative value read from the database is resolved under BaseDir with GetFilePath;
            // rooted paths and null pass through unchanged.
            set => BallTrajectoryFilePath = value == null || IsPathRooted(value)
                ? value
                : BaseDir.GetFilePath(value);
        }

        [Property(nameof(ClubTrajectoryFilePath))]
        public virtual string ClubTrajectoryFilePathRaw
        {
            // As with the ball path, a path outside BaseDir is persisted as null, whereas
            // VideoClip stores such paths absolute.
            get => ClubTrajectoryFilePath?.IsSubPathOf(BaseDir.FullName) == true
                ? ClubTrajectoryFilePath.RelativeToDir(BaseDir)
                : null;

            set => ClubTrajectoryFilePath = value == null || IsPathRooted(value)
                ? value
                : BaseDir.GetFilePath(value);
        }
    }
}
