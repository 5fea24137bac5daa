/*
 * Names and describes a set of test activities and owns the set's TestSetActivity rows. Writes to
 * Name and Description go through SetValue, while the two-argument constructor fills the backing
 * fields directly and skips it.
 */
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("TestSet", Lazy = true)]
    public class TestSet : EntityBaseClass, ITestSet
    {
        #region Fields

        private string _name;
        private string _description;

        #endregion

        #region Constructors

        public TestSet()
        {
        }

        public TestSet(string name, string description)
        {
            _name = name;
            _description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Inverse: each TestSetActivity's TestSet reference writes the TestSetId column, so a new
        /// activity needs that reference set. AllDeleteOrphan deletes any activity removed from
        /// this set.
        /// </summary>
        [HasMany(typeof(TestSetActivity), ColumnKey = "TestSetID", RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
            Lazy = true, BatchSize = 10, Inverse = true)]
        public virtual ICollection<TestSetActivity> Activities { get; set; } = new HashSet<TestSetActivity>();

        /// <summary>
        ///     Unique ID.
        ///     These IDs are assigned by the database automatically.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Identity, "TestSetID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        [Property]
        public virtual string Name
        {
            get => _name;
            set => SetValue(ref _name, value);
        }

        [Property]
        public virtual string Description
        {
            get => _description;
            set => SetValue(ref _description, value);
        }

        
        #endregion
    }
}
