/*
 * Maps a dated, named session for a StudentGroup together with the Takes recorded in it, and
 * exposes those takes read-only to IStudentOrGroupSession callers.
 */
using Castle.ActiveRecord;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("GroupSession", Lazy = true)]
    public class GroupSession : EntityBaseClass, IStudentOrGroupSession
    {
        [PrimaryKey(PrimaryKeyType.Identity, "GroupSessionID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        /// <summary>
        /// Starts at the local DateTime.Now when the object is constructed; loading from the
        /// database overwrites both this and the RangeOfMotion default below.
        /// </summary>
        [Property]
        public virtual DateTime Date { get; set; } = DateTime.Now;

        [Property]
        public virtual string? Name { get; set; }

        [Property]
        public virtual string? TestSetName { get; set; }

        [Property]
        public virtual SessionTypeEnum Type { get; set; } = SessionTypeEnum.RangeOfMotion;

        /// <summary>
        /// Because the relation is inverse, the Take side writes GroupSessionID; BatchSize 100 lets
        /// NHibernate fill the lazy Takes of up to 100 sessions in one query.
        /// </summary>
        [HasMany(typeof(Take), RelationType = RelationType.Set,
            ColumnKey = "GroupSessionID", Lazy = true,
            Cascade = ManyRelationCascadeEnum.SaveUpdate,
            BatchSize = 100,
            Inverse = true)]
        public virtual ICollection<Take> Takes { get; private set; } = new List<Take>();

        [BelongsTo("StudentGroupID", Type = typeof(StudentGroup), Cascade = CascadeEnum.SaveUpdate)]
        public virtual StudentGroup? StudentGroup { get; set; }

        /// <summary>
        /// Backing implementation of this interface's Takes property.
        /// </summary>
        IEnumerable<Take> IStudentOrGroupSession.Takes => Takes;
    }
}
