/*
 * Maps a dated session of one student holding a set of takes, and exposes those takes read-only
 * through IStudentOrGroupSession.
 */
using System.Collections;
using System.Text;
using Castle.ActiveRecord;
using MelraLin.DomainModel.Entities;
using MelraLin.DomainModel.Session;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("Session", Lazy = true)]
public class StudentSession : EntityBaseClass, IStudentOrGroupSession
{
    [PrimaryKey(PrimaryKeyType.Identity, "SessionID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    /// <summary>
    /// Defaults to the local time at creation; a value loaded from the Timestamp column replaces
    /// it.
    /// </summary>
    [Property(ColumnType = "Timestamp")]
    public virtual DateTime Date { get; set; } = DateTime.Now;
    
    /// <summary>
    /// Because of required, code creating a session must set Name in its initializer.
    /// </summary>
    [Property]
    public virtual required string Name { get; set; }

    [Property]
    public virtual string? TestSetName { get; set; }

    [BelongsTo("StudentID", Type = typeof(Student), Cascade = CascadeEnum.SaveUpdate)]
    public virtual Student Student { get; set; }

    [Property]
    public virtual SessionTypeEnum Type  { get; set; }

    /// <summary>
    /// Inverse, so each Take's Session property writes SessionID; takes removed from the set or
    /// belonging to a deleted session are deleted, loading in batches of 100.
    /// </summary>
    [HasMany(typeof (Take),
        RelationType = RelationType.Set,
        ColumnKey = "SessionID",
        Lazy = true,
        Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
        BatchSize = 100,
        Inverse = true)]
    public virtual ICollection<Take> Takes { get; private set; } = [];

    IEnumerable<Take> IStudentOrGroupSession.Takes => Takes;

    public override string ToString()
    {
        var x = new StringBuilder();
        x.AppendLine(" --- StudentSession object --- ");
        x.AppendLine($"Session ID: {id}");
        x.AppendLine($"Date: {Date}");
        x.AppendLine($"Type: {Type}");
        // Embeds the student's own multi-line text.
        x.AppendLine($"Student: {Student}");

        return x.ToString();
    }
}
