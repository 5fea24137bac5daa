/*
 * Stores a student's profile: names, contact and address text, body measurements and handedness,
 * plus links to groups, sessions, sports and an optional instructor. Handedness is the stored
 * field, and the obsolete IsLeftHanded maps onto it. CenterOfMass is an owned type kept with the
 * student, and FullName is computed on read and not stored.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Students
{
    public class Student
    {
        [Key]
        public int Id { get; set; }

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string BirthYear { get; set; }

        public string Handicap { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public Handedness? Handedness { get; set; }

        [NotMapped]
        [System.Obsolete("Use Handedness instead")]
        public bool IsLeftHanded
        {
            // Reads true only for Left; both Right and null read false.
            get => Handedness == Protocol.Handedness.Left;
            // Writing false stores Right, never null, so a null value does not survive a
            // read-and-write round trip through this property.
            set => Handedness = value ? Protocol.Handedness.Left : Protocol.Handedness.Right;
        }

        public string Address { get; set; }

        public string Address2 { get; set; }

        public string Address3 { get; set; }

        public CenterOfMass CenterOfMass { get; set; }

        public Length FootLength { get; set; }

        public Mass? UserWeight { get; set; }

        public GenderEnum? Gender { get; set; }

        public bool ReadOnly { get; set; }

        #region Navigation

        /// <summary>
        /// Paired with StudentGroup.Students, so there is a collection on both ends.
        /// </summary>
        public virtual ICollection<StudentGroup> Groups { get; set; } = new List<StudentGroup>();

        public virtual ICollection<SessionStudent> Sessions { get; set; } = new List<SessionStudent>();

        public virtual ICollection<StudentSport> Sports { get; set; } = new List<StudentSport>();

        /// <summary>
        /// Nullable, so a student may exist without an instructor.
        /// </summary>
        public int? InstructorId { get; set; }

        [ForeignKey("InstructorId")]
        public virtual Instructor Instructor { get; set; }

        #endregion

        #region Convenience properties

        [NotMapped]
        public string FullName => FirstName + " " + LastName;

        #endregion
    }
}
