/*
 * Names a group of students that may have an instructor, along with the group sessions that
 * reference it through SessionGroup.StudentGroupId.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Students
{
    public class StudentGroup
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        #region Navigation

        public virtual ICollection<SessionGroup> Sessions { get; set; } = new List<SessionGroup>();

        public virtual ICollection<Student> Students { get; set; } = new List<Student>();

        /// <summary>
        /// The parameterless constructor leaves Name empty. The other sets it to the argument, so
        /// passing null replaces the empty default with null.
        /// </summary>
        public StudentGroup() { }

        public StudentGroup(string name) {
            this.Name = name;
        }

        public int? InstructorId { get; set; }

        [ForeignKey("InstructorId")]
        public virtual Instructor Instructor { get; set; }

        #endregion
    }
}
