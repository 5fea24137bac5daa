/*
 * Names a test set with a description and its activities. Each TestSetActivity points back by a
 * required TestSetId and carries its own TestOrder value.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.TestSets
{
    public class TestSet
    {
        [Key]
        public int Id { get; set; }

        public virtual string Name { get; set; } = string.Empty;

        public virtual string Description { get; set; } = string.Empty;

        #region Navigation

        public virtual ICollection<TestSetActivity> Activities { get; set; } = new List<TestSetActivity>();

        #endregion
    }
}
