/*
 * Maps an instructor's login details and home page, and owns the groups, lessons and students tied
 * to that instructor; deleting an instructor cascades to all three.
 */
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("Instructor", Lazy = true)]
    public class Instructor : EntityBaseClass
    {
        public const string DefaultFirstName = "instructor0";
        public const string DefaultPassword = "password0";
        public const string DefaultUsername = "username0";

        // Virtual

        /// <summary>
        /// get the default student group for the "My Students" tabs
        /// </summary>
        public virtual StudentGroup DefaultGroup
            => Groups.FirstOrDefault();

        // Database Persisted

        [Property]
        public virtual string? HomePage { get; set; }

        [PrimaryKey(PrimaryKeyType.Identity, "InstructorID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        [Property]
        public virtual string Password { get; set; }

        [Property]
        public virtual string Username { get; set; }

        /// <summary>
        /// Starts as an empty string, although the property type allows null.
        /// </summary>
        [Property]
        public virtual string? FirstName { get; set; } = string.Empty;

        /// <summary>
        /// Groups is a Set relation, so DefaultGroup's FirstOrDefault follows no defined order once
        /// there are several groups, and it returns null when there are none.
        /// </summary>
        [HasMany(typeof(StudentGroup), ColumnKey = "InstructorID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<StudentGroup> Groups { get; private set; } = new List<StudentGroup>();

        [HasMany(typeof(Lesson), ColumnKey = "InstructorID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<Lesson> Lessons { get; private set; } = new List<Lesson>();

        /// <summary>
        /// All three collections are inverse and have private setters, so the link must be set on
        /// the child side; removing an item deletes it as an orphan.
        /// </summary>
        [HasMany(typeof(Student), ColumnKey = "InstructorID", Lazy = true, RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Inverse = true)]
        public virtual ICollection<Student> Students { get; private set; } = new List<Student>();
    }
}
