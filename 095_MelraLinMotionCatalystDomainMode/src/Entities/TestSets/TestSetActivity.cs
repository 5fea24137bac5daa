/*
 * Places one activity in a test set. TestSetId is non-nullable, so each row needs a set, and
 * TestOrder is a plain int stored per row.
 */
using MelraLin.DomainModel.Core;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.TestSets
{
    public class TestSetActivity
    {
        [Key]
        public int Id { get; set; }

        public int TestSetId { get; set; }

        [ForeignKey("TestSetId")]
        public virtual TestSet TestSet { get; set; }

        public int TestOrder { get; set; }

        public ActivityEnum Activity { get; set; }
    }
}
