/*
 * Maps one activity entry of a test set to the TestSetActivity table, with its position given by
 * TestOrder. Its TestSetId column is the foreign key that TestSet's inverse Activities collection
 * is read through.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using Castle.ActiveRecord;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("TestSetActivity", Lazy = true)]
public class TestSetActivity : EntityBaseClass
{
    public TestSetActivity()
    { }

    [PrimaryKey(PrimaryKeyType.Identity, "TestSetActivityID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [BelongsTo("TestSetId", Type = typeof(TestSet), Cascade = CascadeEnum.SaveUpdate)]
    public virtual TestSet TestSet { get; set; }

    [Property]
    public virtual int TestOrder { get; set; }

    [Property]
    public virtual ActivityEnum Activity { get; set; }
}
