/*
 * Maps a named group of students that belongs to one instructor, together with the group's
 * sessions. Students are linked through a join table and outlive the group, while sessions are
 * children that are deleted with it.
 */
using Castle.ActiveRecord;
using Castle.ActiveRecord.Framework;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Common;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Common.FileSystem;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Filters;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Common.ModelDataInfo;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Persistence.ActiveRecord.EntityBase;
using TelnoRen.Utilities.Conversion;
using TelnoRen.Model.Common.FilterTemplates;
using TelnoRen.Common.Enums;
using TelnoRen.Utilities.Extensions;


namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("StudentGroup", Lazy = true)]
    public class StudentGroup : EntityBaseClass<StudentGroup>, IStudentGroup
    {
        #region Private member variables
        /// <summary>
        /// Both lists start empty, so a group built in code can collect sessions and students
        /// before it is saved.
        /// </summary>
        private IList<ISession> _sessions = new TransientThreadSafeListCollection<ISession>();
        private IList<IStudent> _students = new TransientThreadSafeListCollection<IStudent>();
        #endregion

        #region Database properties

        [PrimaryKey(PrimaryKeyType.Identity, "GroupID")]
        public virtual int id { get; set; }

        /// <summary>
        /// Saving or updating the group cascades to its instructor, which is referenced through the
        /// InstructorID column.
        /// </summary>
        [BelongsTo("InstructorID", Type = typeof(Instructor), Cascade = CascadeEnum.SaveUpdate)]
        public virtual IInstructor Instructor { get; set; }

        [Property]
        public virtual string Name { get; set; }

        /// <summary>
        /// Many-to-many through StudentGroup_Student (GroupID to StudentID) with set semantics, so
        /// each student is linked at most once. The cascade is SaveUpdate only, so deleting the
        /// group does not delete the students.
        /// </summary>
        [HasAndBelongsToMany(typeof(Student), 
            ColumnKey = "GroupID", Table = "StudentGroup_Student", ColumnRef = "StudentID", 
            CollectionType = typeof(ListCollectionFactory<IStudent>), 
            Cascade = ManyRelationCascadeEnum.SaveUpdate, 
            RelationType = RelationType.Set, 
            Lazy = true)]
        public virtual IList<IStudent> Students
        {
            get { return _students;}
            set { _students = value; }
        }
        #endregion


        #region Relational
        /// <summary>
        /// Inverse side: the GroupSession's own StudentGroupID decides the link, so adding a
        /// session to this list alone does not store it. AllDeleteOrphan deletes sessions that are
        /// dropped from the list or belong to a deleted group. Session lists load in batches of
        /// ten.
        /// </summary>
        [HasMany(typeof(GroupSession), 
            ColumnKey = "StudentGroupID", 
            Lazy = true,
            CollectionType = typeof(ListCollectionFactory<ISession>), 
            Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
            Inverse=true,
            RelationType= RelationType.Set, 
            BatchSize=10)]
        public virtual IList<ISession> Sessions
        {
            get { return _sessions;}
            set { _sessions = value; }
        }
        #endregion






        /// <summary>
        /// Delegates to the base delete; the cascade settings on the mappings above decide what is
        /// removed along with the group.
        /// </summary>
        public override void Delete()
        {
            base.Delete();
        }
        
 


    }
}
