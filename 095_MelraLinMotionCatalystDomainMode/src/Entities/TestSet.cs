/*
 * Persists a named test set with a description in the TestSet table under an identity-generated
 * key, and routes Name and Description through the base class's SetValue. Activities is an
 * inverse, lazily loaded set, so each TestSetActivity's own TestSet reference holds the foreign
 * key. Saving the set cascades to its activities.
 */
using MelraLin.MotionCatalyst.DomainModel.Utils;
using Castle.ActiveRecord;
using System.Collections.Generic;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("TestSet", Lazy = true)]
public class TestSet : EntityBaseClass, ITestSet
{
    public TestSet()
    { }

    /// <summary>
    /// Writes the backing fields directly, so SetValue is not called during construction.
    /// </summary>
    public TestSet(string name, string description)
    {
        _name = name;
        _description = description;
    }

    [PrimaryKey(PrimaryKeyType.Identity, "TestSetID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [Property]
    public virtual string Name
    {
        get => _name;
        set => SetValue(ref _name, value);
    }
    private string _name;

    [Property]
    public virtual string Description
    {
        get => _description;
        set => SetValue(ref _description, value);
    }
    private string _description;

    /// <summary>
    /// Starts as an empty list, so a new test set never has a null collection.
    /// </summary>
    [HasMany(typeof(TestSetActivity), ColumnKey = "TestSetID", RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.SaveUpdate, Lazy = true, BatchSize = 10,
        Inverse = true)]
    public virtual ICollection<TestSetActivity> Activities { get; set; } = new List<TestSetActivity>();
}
