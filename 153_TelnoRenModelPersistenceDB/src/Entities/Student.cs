/*
 * Maps a student record through Castle ActiveRecord and exposes it as IStudent. Personal fields
 * are persisted properties whose setters go through SetValue and then raise a change notification.
 * Sessions and group memberships are lazily loaded collections, and the optional instructor is a
 * plain reference. Five read-only properties run a new HQL query on every read to fetch this
 * student's takes, split by whether TakeType is Imported. Deleting a student first removes each
 * session's files and then the student's own storage folder.
 */
using System;
using Castle.ActiveRecord;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Persistence.ActiveRecord.EntityBase;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Services.Logging;
using System.Collections.Generic;

using TelnoRen.Model.Persistence.FileStorage;
using Castle.ActiveRecord.Queries;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("Student", Lazy = true)]
    public class Student : EntityBaseClass<Student>, IStudent
    {
        string _address;

        string _address2;

        string _address3;

        string _birthYear;

        string _email;

        string _firstName;

        string _handicap;

        string _info;

        bool _isLinks;

        string _lastName;

        string _phone;

        /// <summary>
        /// Both collections start as empty lists, so a new unsaved student never hands out null;
        /// the Sessions and Groups setters can replace them with other instances.
        /// </summary>
        IList<ISession> _sessions = new TransientThreadSafeListCollection<ISession>();
        IList<IStudentGroup> _groups = new TransientThreadSafeListCollection<IStudentGroup>();

        /// <summary>
        /// NHibernate needs a parameterless constructor to build entities loaded from the database.
        /// </summary>
        public Student()
        {
        }

        /// <summary>
        /// Each value is assigned through its property setter, so it passes through SetValue and
        /// raises the same notifications as a later edit. Address, Address2, Address3, Info and
        /// Instructor stay unset.
        /// </summary>
        public Student(string firstName, string lastName, string birth, string handicap, string phone, string email, bool links)
        {
            FirstName = firstName;
            LastName = lastName;
            BirthYear = birth;
            Handicap = handicap;
            Phone = phone;
            Email = email;
            IsLinks = links;
        }

        /// <summary>
        /// The database's native generator assigns the key; until then the int keeps its default of
        /// 0.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Native, "StudentID", Generator = PrimaryKeyType.Native)]
        public virtual int id { get; set; }

        /// <summary>
        /// Deleting a student leaves the referenced Instructor in place.
        /// </summary>
        [BelongsTo("InstructorID", Cascade = CascadeEnum.None, Type = typeof(Instructor))]
        public virtual IInstructor Instructor { get; set; }

        /// <summary>
        /// Address2, Address3 and the other simple fields share one setter pattern: store through
        /// SetValue, then raise a notification named after the property.
        /// </summary>
        [Property]
        public virtual string Address2
        {
            get { return _address2; }
            set
            {
                SetValue(ref _address2, value);
                RaisePropertyChanged(this, "Address2");
            }
        }

        [Property]
        public virtual string Address3
        {
            get { return _address3; }
            set
            {
                SetValue(ref _address3, value);
                RaisePropertyChanged(this, "Address3");
            }
        }

        /// <summary>
        /// Inverse = true makes the Session side's StudentID column own the link, so adding to this
        /// list alone does not write that column. Saving the student cascades saves and updates to
        /// its sessions. BatchSize lets one query load the sessions of up to 10 students.
        /// </summary>
        [HasMany(typeof(Session), ColumnKey = "StudentID", RelationType = RelationType.Bag, Cascade = ManyRelationCascadeEnum.SaveUpdate, CollectionType = typeof(ListCollectionFactory<ISession>), Lazy = true, Inverse = true, BatchSize = 10)]
        public virtual IList<ISession> Sessions
        {
            get { return _sessions; }
            set { _sessions = value; }
        }

        /// <summary>
        /// Deleting a student removes only the join rows, not the StudentGroup entities
        /// themselves.
        /// </summary>
        [HasAndBelongsToMany(typeof(StudentGroup), ColumnKey = "StudentID", Table = "StudentGroup_Student", ColumnRef = "GroupID", RelationType = RelationType.Bag, Cascade = ManyRelationCascadeEnum.None, CollectionType = typeof(ListCollectionFactory<IStudentGroup>), Lazy = true, Inverse = false)]
        public virtual IList<IStudentGroup> Groups
        {
            // Inverse = false means this side writes the join rows in StudentGroup_Student when
            // the list changes.
            get { return _groups; }
            set { _groups = value; }
        }

        /// <summary>
        /// No result is cached, so every read hits the database. Callers must check for null: it is
        /// returned both when no take matches and when the query throws, and an empty array is
        /// never returned.
        /// </summary>
        public virtual ITake[] Takes
        {
            get
            {
                // The positional ? is bound to this student, and the query follows each Take
                // through its Session to that Session's Student.
                var query = new SimpleQuery<Take>(@"
                     from Take t 
                     where t.Session.Student = ?", this);
                Take[] takes = null;
                try
                {
                    takes = query.Execute();
                }
                catch
                {
                }

                if (takes == null || takes.Length == 0)
                {
                    return null;
                }
                return takes;
            }
        }

        public virtual ITake[] SessionsWithImportedTakes
        {
            get
            {
                // The query selects Takes, matching the type it is declared with.
                var query = new SimpleQuery<Take>("select t from Session s, Take t where t.Session = s and t.Session.Student = ? and t.TakeType = " + (int)TakeType.Imported, this);

                Take[] takes = null;
                try
                {
                    takes = query.Execute();
                }
                catch (Exception)
                {
                }

                if (takes == null || takes.Length == 0)
                {
                    return null;
                }
                return takes;
            }
        }

        public virtual ITake[] SessionsWithoutImportedTakes
        {
            get
            {
                // This matches takes of this student that are not imported, selected as Takes.
                var query = new SimpleQuery<Take>("select t from Session s, Take t where t.Session = s and t.Session.Student = ? and t.TakeType != " + (int)TakeType.Imported, this);

                // On a query exception the catch below leaves takes null, so a failure reads the
                // same as "no takes".
                Take[] takes = null;
                try
                {
                    takes = query.Execute();
                }
                catch (Exception)
                {
                }

                if (takes == null || takes.Length == 0)
                {
                    return null;
                }
                return takes;
            }
        }

        public virtual ITake[] ImportedTakes
        {
            get
            {
                // This is the shortest form of the imported-take filter: the take's session must
                // belong to this student and its TakeType must equal Imported's integer value.
                var query = new SimpleQuery<Take>("from Take t where t.Session.Student = ? and t.TakeType = " + (int)TakeType.Imported, this);

                Take[] takes = null;
                try
                {
                    takes = query.Execute();
                }
                catch (Exception)
                {
                }

                if (takes == null || takes.Length == 0)
                {
                    return null;
                }
                return takes;
            }
        }

        public virtual ITake[] NotImportedTakes
        {
            get
            {
                // This has the same shape as ImportedTakes with the comparison inverted. It covers
                // every TakeType other than Imported.
                var query = new SimpleQuery<Take>("from Take t where t.Session.Student = ? and t.TakeType != " + (int)TakeType.Imported, this);

                Take[] takes = null;
                try
                {
                    takes = query.Execute();
                }
                catch (Exception)
                {
                }

                if (takes == null || takes.Length == 0)
                {
                    return null;
                }
                return takes;
            }
        }

        [Property]
        public virtual string FirstName
        {
            get { return _firstName; }
            set
            {
                SetValue(ref _firstName, value);
                // The FullName notification is raised because FullName is built from this field.
                RaisePropertyChanged(this, "FullName");
            }
        }

        [Property]
        public virtual string LastName
        {
            get { return _lastName; }
            set
            {
                SetValue(ref _lastName, value);
                // The FullName notification is raised because FullName is built from this field.
                RaisePropertyChanged(this, "FullName");
            }
        }

        [Property]
        public virtual string BirthYear
        {
            get { return _birthYear; }
            set
            {
                SetValue(ref _birthYear, value);
                RaisePropertyChanged(this, "BirthYear");
            }
        }

        [Property]
        public virtual string Handicap
        {
            get { return _handicap; }
            set
            {
                SetValue(ref _handicap, value);
                RaisePropertyChanged(this, "Handicap");
            }
        }

        [Property]
        public virtual string Phone
        {
            get { return _phone; }
            set
            {
                SetValue(ref _phone, value);
                RaisePropertyChanged(this, "Phone");
            }
        }

        [Property]
        public virtual string Email
        {
            get { return _email; }
            set
            {
                SetValue(ref _email, value);
                RaisePropertyChanged(this, "Email");
            }
        }

        [Property]
        public virtual string Address
        {
            get { return _address; }
            set
            {
                SetValue(ref _address, value);
                RaisePropertyChanged(this, "Address");
            }
        }

        [Property]
        public virtual string Info
        {
            get { return _info; }
            set
            {
                SetValue(ref _info, value);
                RaisePropertyChanged(this, "Info");
            }
        }

        [Property]
        public virtual bool IsLinks
        {
            get { return _isLinks; }
            set
            {
                SetValue(ref _isLinks, value);
                RaisePropertyChanged(this, "IsLinks");
            }
        }

        /// <summary>
        /// String.Format renders null as empty, so FirstName "Ann" with a null LastName gives "Ann
        /// " with a trailing space.
        /// </summary>
        public virtual string FullName
        {
            get { return String.Format("{0} {1}", FirstName, LastName); }
        }

        #region Supporting Methods

        /// <summary>
        /// The order matters. The base handling runs first, then each session's files are deleted,
        /// then the student folder. The non-recursive Directory.Delete in DeleteFiles throws on a
        /// non-empty directory, so anything still inside keeps the folder in place.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();

            // Iterating may lazily load the sessions. Each ISession is cast to Session, and an
            // entry of another type would throw InvalidCastException.
            foreach (Session session in Sessions)
            {
                session.DeleteFiles();
            }

            DeleteFiles();
        }

        /// <summary>
        /// FileStorage.GetStudentFolder computes the folder, which is removed only if it exists and
        /// is empty. Any exception is logged as a warning and not rethrown, so a leftover folder
        /// never stops the entity deletion.
        /// </summary>
        public virtual void DeleteFiles()
        {
            try
            {
                var path = FileStorage.FileStorage.GetStudentFolder(this);
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path);
                }
            }
            catch (Exception e)
            {
                Log.Model.Warn("Student.DeleteFiles(): Could not delete student folder. TODO Delete on startup.\n" + e);
            }
        }
        #endregion
    }
}
