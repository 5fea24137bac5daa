/*
 * Links a student to one sport value. StudentId is nullable, so a row can exist with no student
 * attached.
 */
using MelraLin.DomainModel.Core;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Students
{
    public class StudentSport
    {
        [Key]
        public int Id { get; set; }

        public int? StudentId { get; set; }

        [ForeignKey("StudentId")]
        public virtual Student Student { get; set; }

        public SportEnum Sport { get; set; }
    }
}
