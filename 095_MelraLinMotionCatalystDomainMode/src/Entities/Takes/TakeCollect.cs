/*
 * Tracks a take's collection criteria, stage, last update time and optional size. TakeId is both
 * key and foreign key, so each take has at most one TakeCollect row.
 */
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Collect;

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Takes
{
    public class TakeCollect
    {
        [Key]
        public virtual int TakeId { get; set; }

        [ForeignKey("TakeId")]
        public virtual Take Take { get; set; }

        public string Criteria { get; set; } = string.Empty;

        public StageEnum Stage { get; set; }

        public DateTime LastUpdate { get; set; }

        public long? Size { get; set; }
    }
}
