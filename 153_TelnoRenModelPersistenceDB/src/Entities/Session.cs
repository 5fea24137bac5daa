/*
 * ActiveRecord entity for one session of a student and the takes recorded in it. Date defaults to
 * the time of creation. When the entity is deleted, OnDelete also removes each take's files and
 * marks the student's session folder for asynchronous deletion. Type and StudentGroup are not
 * mapped and return fixed values in this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Castle.ActiveRecord;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Persistence.ActiveRecord.EntityBase;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("Session", Lazy = true)]
    public class Session : EntityBaseClass<Session>, ISession
    {
        #region Member Variables

        /// <summary>
        /// The list starts out empty for new sessions; when loaded, the mapped collection can
        /// replace it through the Takes setter.
        /// </summary>
        private IList<ITake> _takes = new TransientThreadSafeListCollection<ITake>();

        #endregion

        public Session()
        {
            // Local time, stored in a Timestamp column.
            Date = DateTime.Now;
        }

        #region overrides

        public override string ToString()
        {
            return string.Format("Session id({0}) date({1}) type({2})", id, Date, Type);
        }

        #endregion

        #region ISession Properties

        [PrimaryKey(PrimaryKeyType.Identity, Column = "SessionID")]
        public virtual int id { get; set; }

        [BelongsTo("StudentID", Type = typeof (Student), Cascade = CascadeEnum.SaveUpdate)]
        public virtual IStudent Student { get; set; }

        /// <summary>
        /// Inverse = true leaves SessionID to be written from the Take side. AllDeleteOrphan
        /// deletes takes removed from this list. BatchSize 3 loads the lazy collections of up to
        /// three sessions at once.
        /// </summary>
        [HasMany(typeof (Take), RelationType.Bag, ColumnKey = "SessionID", Lazy = true, Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, CollectionType = typeof (ListCollectionFactory<ITake>), BatchSize = 3, Inverse = true)]
        public virtual IList<ITake> Takes
        {
            get { return _takes; }
            set { _takes = value; }
        }

        /// <summary>
        /// Not mapped to a column. This class always reports None, and because the property is
        /// virtual a subclass can report another value.
        /// </summary>
        public virtual SessionType Type
        {
            get { return SessionType.None; }
        }

        public virtual IStudentGroup StudentGroup
        {
            get { return null; }
        }

        [Property(ColumnType = "Timestamp")]
        public virtual DateTime Date { get; set; }

        [Property]
        public virtual string Name { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// File cleanup runs after the base delete handling. DeleteFiles catches its own
        /// exceptions, so a file problem does not propagate out of OnDelete.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            DeleteFiles();
        }

        /// <summary>
        /// Enumerating Takes may load the lazy collection. Each element is cast to Take, and any
        /// exception, including a failed cast, stops the loop and is only logged. The folder step
        /// is skipped when there is no Student or no folder path.
        /// </summary>
        public virtual void DeleteFiles()
        {
            try
            {
                // "N/A" is used only in the log line.
                var studentName = Student!= null? Student.FullName : "N/A";
                Log.Model.DebugFormat("Session.DeleteFiles(): Deleting files in session({0}) of student '{1}' dated '{2}'.", id, studentName, Date.ToString("yyyy-MM-dd HH:mm:ss"));

                foreach (Take take in Takes)
                {
                    take.DeleteFiles();
                }

                if (Student != null)
                {
                    var path = FileStorage.FileStorage.GetStudentSessionFolder(Student, this);
                    if(path != null)
                        FileDeleteHelper.MarkDirectoryForDeletionAsync(new DirectoryInfo(path));
                }
            }
            catch (Exception e)
            {
                Log.Model.Error("Session.DeleteFiles(): Error deleting files.", e);
            }
        }

        #endregion
    }
}
