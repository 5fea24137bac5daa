/*
 * Holds the recording-device data of one take. Its Id is both key and foreign key to Take, so each
 * row shares its key with one Take. Single references lead to launch monitor and sensor plate
 * data. Collections gather pressure pads, force plates, motion captures and video clips, and
 * VideoClip links back through its nullable HardwareDataId.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities
{
    public class HardwareData
    {
        [Key]
        [ForeignKey(nameof(Take))]
        public int Id { get; set; }

        public virtual bool IsLeftHanded { get; set; }

        #region Navigation

        public virtual Take Take { get; set; }

        public virtual LaunchMonitorData LaunchMonitor { get; set; }

        public virtual SensorPlateData SensorPlate { get; set; }

        /// <summary>
        /// Each collection starts as an empty list, so a new instance can be added to without a
        /// null check.
        /// </summary>
        public virtual ICollection<PressureData> PressurePads { get; set; } = new List<PressureData>();

        public virtual ICollection<ForceData> ForcePlates { get; set; } = new List<ForceData>();

        public virtual ICollection<MotionCapture> MotionCaptures { get; set; } = new List<MotionCapture>();

        public virtual ICollection<VideoClip> Videos { get; set; } = new List<VideoClip>();

        #endregion
    }
}
