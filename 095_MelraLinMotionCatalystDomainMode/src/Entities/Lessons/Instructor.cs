/*
 * Models an instructor account: its login fields plus the groups, lessons and students tied to it.
 * Lesson holds a required InstructorId, while Student and StudentGroup hold nullable ones.
 * GetDefaultInstructor builds an unsaved sample instance.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using System.Linq;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Lessons
{
    public class Instructor
    {
        [Key]
        public int Id { get; set; }

        public string FirstName { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the other strings, HomePage starts as null.
        /// </summary>
        public string HomePage { get; set; }

        #region Navigation

        public virtual ICollection<StudentGroup> Groups { get; set; } = new List<StudentGroup>();

        public virtual ICollection<Lesson> Lessons { get; set; } = new List<Lesson>();

        public virtual ICollection<Student> Students { get; set; } = new List<Student>();

        /// <summary>
        /// Not stored. It returns the first element of Groups, or null when Groups is empty, so its
        /// result follows the collection's enumeration order.
        /// </summary>
        [NotMapped]
        public virtual StudentGroup DefaultGroup => Groups.FirstOrDefault();

        #endregion

        /// <summary>
        /// passwordSalted picks the fixed pre-computed string instead of the plain value. Id stays
        /// 0 and the collections stay empty.
        /// </summary>
        public static Instructor GetDefaultInstructor(bool passwordSalted = false)
        {
            return new Instructor
                       {
                           FirstName = "instructor0",
                           Username = "username0",
                           Password = passwordSalted ? "541851BFEFA38949FBD2166FE2DEC175" : "password0"
                       };
        }
    }
}
