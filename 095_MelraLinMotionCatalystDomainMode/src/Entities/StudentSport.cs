/*
 * Maps one sport entry of a student; Student.Sports owns these rows, so StudentID is written from
 * this Student property and orphaned entries are deleted.
 */
using Castle.ActiveRecord;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Entities;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("StudentSport", Lazy = true)]
public class StudentSport : EntityBaseClass, IStudentSport
{
    public StudentSport() { }

    [PrimaryKey(PrimaryKeyType.Identity, "StudentSportID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [BelongsTo("StudentID", Type = typeof(Student), Cascade = CascadeEnum.SaveUpdate)]
    public virtual Student Student { get; set; }

    [Property]
    public virtual SportEnum Sport { get; set; }
}
