/*
 * Maps the DatabaseInfo table, whose Version column records the schema version of a stored
 * database.
 */
using Castle.ActiveRecord;
using Castle.ActiveRecord.Queries;
using TelnoRen.Model.Persistence.DB.Entities;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("DatabaseInfo",Lazy=true)]    
    public class DatabaseInfo : ActiveRecordBase<DatabaseInfo>
    {
        #region Constant values
        /// <summary>
        /// Holds 27, the same value as KNOWN_DATABASE_VERSION in MigrationManager.
        /// </summary>
        public const int DATABASE_VERSION = 27;
        #endregion
        
        public DatabaseInfo()
        {
        }

        #region Database properties

        [PrimaryKey(PrimaryKeyType.Identity, "DatabaseInfoID")]
        public virtual int id
        {
            get;
            set;
        }

        [Property]
        public virtual int Version { get; set; }

        #endregion

        #region Static Functions

        /// <summary>
        /// Queries with FindFirst on every read and caches nothing, so each access goes to the
        /// database.
        /// </summary>
        public static DatabaseInfo Info
        {
            get
            {
                return FindFirst();
            }
        }

        #endregion
    }
}
