/*
 * Holds open, playback, share, export and upload counters for a take. It is keyed by TakeId, so
 * there is one row per take, and the counters start at zero.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Takes
{
    public class TakeStats
    {
        [Key]
        public virtual int TakeId { get; set; }

        [ForeignKey("TakeId")]
        public virtual Take Take { get; set; }

        public int Opened { get; set; }

        public int PlayedBack { get; set; }

        public int Shared { get; set; }

        public int Exported { get; set; }

        public int Uploaded { get; set; }
    }
}
