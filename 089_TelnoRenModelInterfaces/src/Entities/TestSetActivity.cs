using Castle.ActiveRecord;
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Entities
{
    /// <summary>
    /// One activity within a test set, positioned by TestOrder.
    /// </summary>
    [ActiveRecord("TestSetActivity", Lazy = true)]
    public class TestSetActivity : EntityBaseClass
    {
        public TestSetActivity()
        {
        }

        #region Properties

        /// <summary>
        /// primary key of TestSetActivity
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Identity, "TestSetActivityID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        /// <summary>
        /// testSetId foreign key of TestSetActivity
        /// </summary>
        [BelongsTo("TestSetId", Type = typeof(TestSet), Cascade = CascadeEnum.SaveUpdate)]
        public virtual TestSet TestSet { get; set; }

        /// <summary>
        /// TestOrder in TestSetActivity
        /// </summary>
        [Property]
        public virtual int TestOrder { get; set; }

        /// <summary>
        /// Activity in TestSetActivity
        /// </summary>
        [Property]
        public virtual ActivityEnum Activity { get; set; }

        #endregion

    }
}
