/*
 * Entity linking a motion capture data file to a HardwareData record through HardwareDataId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals
{
    public class MotionCapture
    {
        [Key]
        public int Id { get; set; }

        public int HardwareDataId { get; set; }

        [ForeignKey(nameof(HardwareDataId))]
        public virtual HardwareData HardwareData { get; set; }

        /// <summary>
        /// Unmapped pass-through that reads and writes DataFilePath unchanged, so only DataFilePath
        /// is stored.
        /// </summary>
        [NotMapped]
        public string DataFilePathAbsolute
        {
            get => DataFilePath;
            set => DataFilePath = value;
        }

        public virtual string DataFilePath { get; set; }

    }
}
