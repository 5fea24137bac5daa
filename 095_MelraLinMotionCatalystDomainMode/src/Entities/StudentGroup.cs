/*
 * Maps a named student group with its instructor, group sessions and members; membership shares
 * the StudentGroup_Student table with Student.Groups.
 */
using System.Collections;
using Castle.ActiveRecord;
using MelraLin.DomainModel.Entities;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("StudentGroup", Lazy = true)]
public class StudentGroup : EntityBaseClass, IStudentGroupInfo
{
    /// <summary>
    /// Inverse with AllDeleteOrphan: each GroupSession writes its own StudentGroupID, and sessions
    /// removed from this set or belonging to a deleted group are deleted.
    /// </summary>
    [HasMany(
        typeof (GroupSession),
        ColumnKey = "StudentGroupID",
        RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
        Lazy = true,
        BatchSize = 10,
        Inverse = true)]
    public virtual ICollection<GroupSession> Sessions { get; private set; } = [];
    [PrimaryKey(PrimaryKeyType.Identity, "GroupID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [BelongsTo("InstructorID", Type = typeof(Instructor), Cascade = CascadeEnum.SaveUpdate)]
    public virtual Instructor Instructor { get; set; }

    [Property]
    public virtual string Name { get; set; }

    /// <summary>
    /// Inverse side of the membership table, so changes made only to this set are not written; the
    /// Student.Groups side stores the links.
    /// </summary>
    [HasAndBelongsToMany(
        typeof (Student),
        ColumnKey = "GroupID",
        Table = "StudentGroup_Student",
        ColumnRef = "StudentID",
        RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.SaveUpdate,
        Lazy = true,
        Inverse = true)]
    public virtual ICollection<Student> Students { get; private set; } = [];

    public StudentGroup() { }

    public StudentGroup(string name) : this()
    {
        Name = name;
    }
}
