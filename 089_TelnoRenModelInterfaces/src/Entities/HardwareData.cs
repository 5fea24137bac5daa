/*
 * Gathers the hardware recordings for one Take. Launch monitor and sensor plate data are
 * one-to-one children, while pressure pads, force plates, motion captures and video clips are
 * child sets. The row shares its primary key with the Take, and saves and deletes cascade down to
 * all of this child data.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.Interfaces.Entities.LaunchMonitor;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("HardwareData", Lazy = true)]
    public class HardwareData : EntityBaseClass, IDatabaseEntity
    {
        /// <summary>
        /// The Foreign generator copies the id from Take, so Take must be set before the first
        /// save.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "HardwareDataID")]
        public override int id { get; set; }

        /// <summary>
        /// Persisted in the column named IsLinks.
        /// </summary>
        [Property("IsLinks")]
        public virtual bool IsLeftHanded { get; set; }

        [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(Take))]
        public virtual Take Take { get; set; }

        LaunchMonitorData? _launchMonitorData;
        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(LaunchMonitorData))]
        public virtual LaunchMonitorData? LaunchMonitor
        {
            get => _launchMonitorData;
            // Sets the child's HardwareData back-reference so both ends agree before saving;
            // assigning null clears only this side.
            set
            {
                _launchMonitorData = value;
                if (_launchMonitorData != null)
                {
                    _launchMonitorData.HardwareData = this;
                }
            }
        }

        SensorPlateData? _sensorPlateData;
        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(SensorPlateData))]
        public virtual SensorPlateData? SensorPlate
        {
            get => _sensorPlateData;
            // Uses the same back-reference wiring as LaunchMonitor.
            set
            {
                _sensorPlateData = value;
                if (_sensorPlateData != null)
                {
                    _sensorPlateData.HardwareData = this;
                }
            }
        }

        /// <summary>
        /// These sets are inverse, so the HardwareDataID link is written from the child side; a
        /// child removed from a set is deleted as an orphan.
        /// </summary>
        [HasMany(typeof(PressureData), ColumnKey = "HardwareDataID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<PressureData> PressurePads { get; set; } = new List<PressureData>();

        [HasMany(typeof(ForceData), ColumnKey = "HardwareDataID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<ForceData> ForcePlates { get; set; } = new List<ForceData>();

        [HasMany(typeof(MotionCapture), ColumnKey = "HardwareDataID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<MotionCapture> MotionCaptures { get; set; } = new List<MotionCapture>();

        /// <summary>
        /// Unlike the other sets, this one names no ColumnKey, so the key column falls to the
        /// mapping default; BatchSize 2 loads the Video sets of up to two owners per query.
        /// </summary>
        [HasMany(typeof(VideoClip), RelationType = RelationType.Set, Lazy = true, BatchSize = 2, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<VideoClip> Video { get; set; } = new List<VideoClip>();

    }
}
