// Stand-in for Castle.ActiveRecord: the mapping attributes. ActiveRecordStarter turns them into NHibernate mappings.
using System;

namespace Castle.ActiveRecord
{
    public enum PrimaryKeyType { Identity, Sequence, HiLo, SeqHiLo, UuidHex, UuidString, Guid, GuidComb, Native, Assigned, Foreign, Increment }

    public enum CascadeEnum { None, All, SaveUpdate, Delete }

    public enum ManyRelationCascadeEnum { None, All, SaveUpdate, Delete, AllDeleteOrphan }

    public enum RelationType { Guess, Bag, Set, List }

    public enum FetchEnum { Unspecified, Join, Select }

    /// <summary>Maps a class to a table.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActiveRecordAttribute : Attribute
    {
        public ActiveRecordAttribute() { }
        public ActiveRecordAttribute(string table) { Table = table; }
        public string Table { get; set; }
        public bool Lazy { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute() { }
        public PrimaryKeyAttribute(PrimaryKeyType generator) { Generator = generator; }
        public PrimaryKeyAttribute(PrimaryKeyType generator, string column) { Generator = generator; Column = column; }
        public PrimaryKeyType Generator { get; set; } = PrimaryKeyType.Native;
        public string Column { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
        public PropertyAttribute() { }
        public PropertyAttribute(string column) { Column = column; }
        public string Column { get; set; }
        /// <summary>NHibernate type name of the column.</summary>
        public string ColumnType { get; set; }
    }

    /// <summary>Many-to-one: the column holds the key of the other entity.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BelongsToAttribute : Attribute
    {
        public BelongsToAttribute() { }
        public BelongsToAttribute(string column) { Column = column; }
        public string Column { get; set; }
        public Type Type { get; set; }
        public CascadeEnum Cascade { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : Attribute
    {
        public Type MapType { get; set; }
        public CascadeEnum Cascade { get; set; }
        public FetchEnum Fetch { get; set; }
    }

    /// <summary>A value type whose mapped properties are columns of the owner's table, named ColumnPrefix + column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NestedAttribute : Attribute
    {
        public Type MapType { get; set; }
        public string ColumnPrefix { get; set; }
    }

    /// <summary>One-to-many (or a collection of values when Element is set).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HasManyAttribute : Attribute
    {
        public HasManyAttribute() { }
        public HasManyAttribute(Type mapType) { MapType = mapType; }
        public HasManyAttribute(Type mapType, RelationType relationType) { MapType = mapType; RelationType = relationType; }
        public Type MapType { get; set; }
        public RelationType RelationType { get; set; }
        public string ColumnKey { get; set; }
        public string Table { get; set; }
        /// <summary>Index column of a list.</summary>
        public string Index { get; set; }
        /// <summary>Value column of a collection of values.</summary>
        public string Element { get; set; }
        public bool Lazy { get; set; }
        public bool Inverse { get; set; }
        public int BatchSize { get; set; } = 1;
        public ManyRelationCascadeEnum Cascade { get; set; }
        /// <summary>An NHibernate IUserCollectionType that makes the collection instances.</summary>
        public Type CollectionType { get; set; }
    }

    /// <summary>Many-to-many through the link table Table (ColumnKey = this side, ColumnRef = other side).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HasAndBelongsToManyAttribute : HasManyAttribute
    {
        public HasAndBelongsToManyAttribute(Type mapType) : base(mapType) { }
        public string ColumnRef { get; set; }
    }
}
