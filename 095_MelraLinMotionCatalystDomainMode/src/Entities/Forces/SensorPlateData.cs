/*
 * Holds sensor plate settings, namely a version, an optional gap and an optional layout id, for
 * one HardwareData row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.Forces
{
    public class SensorPlateData
    {
        /// <summary>
        /// The key is also the foreign key, so there is at most one row per HardwareData.
        /// </summary>
        [Key]
        public virtual int HardwareDataId { get; set; }

        [ForeignKey(nameof(HardwareDataId))]
        public virtual HardwareData HardwareData { get; set; }

        public int Version { get; set; }

        public double? Gap { get; set; }

        public Guid? DeviceLayoutId { get; set; }
    }
}
