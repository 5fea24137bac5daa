/*
 * Records a calibration snapshot for a take with its creation time; the calibration text is stored
 * as UTF-8 bytes in the Calibration column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals
{
    public class DataVisualsCalibrationHistory
    {
        [Key]
        public int Id { get; set; }

        [Column("Calibration")]
        public byte[]? CalibrationBlob { get; set; }

        /// <summary>
        /// Unmapped text view over CalibrationBlob: reading decodes UTF-8 and init-only writing
        /// encodes it, with null passing through both ways, e.g. "ab" becomes the bytes 0x61 0x62.
        /// </summary>
        [NotMapped]
        public string? Calibration
        {
            get => CalibrationBlob == null ? null : Encoding.UTF8.GetString(CalibrationBlob);
            init => CalibrationBlob = value != null ? Encoding.UTF8.GetBytes(value) : null;
        }

        public int TakeId { get; set; }

        [ForeignKey(nameof(TakeId))]
        public virtual MotionCatalyst.DomainModel.Entities.Takes.Take Take { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
