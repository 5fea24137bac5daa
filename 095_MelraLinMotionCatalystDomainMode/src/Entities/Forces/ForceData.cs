/*
 * Entity for a force plate data file tied to a HardwareData row, with the plate and layout device
 * identifiers kept as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.Forces
{
    public class ForceData
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Unmapped alias of FilePath; it stores nothing itself and performs no path conversion.
        /// </summary>
        [NotMapped]
        public string FilePathAbsolute
        {
            get => FilePath;
            set => FilePath = value;
        }

        public virtual string FilePath { get; set; }

        public int HardwareDataId { get; set; }

        [ForeignKey(nameof(HardwareDataId))]
        public virtual HardwareData HardwareData { get; set; }

        public string ForcePlateId { get; set; }

        public string LayoutDeviceId { get; set; }
    }
}
