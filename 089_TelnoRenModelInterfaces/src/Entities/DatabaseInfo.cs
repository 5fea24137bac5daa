/*
 * Maps a DatabaseInfo row that carries a Version number, with a static shortcut to the first row.
 */
using System.Diagnostics.CodeAnalysis;
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("DatabaseInfo")]
    public class DatabaseInfo : EntityBaseClass
    {
        public DatabaseInfo() { }

        /// <summary>
        /// Calls FindFirst on every read and caches nothing, so each access queries again.
        /// </summary>
        public static DatabaseInfo Info
        {
            get { return ActiveRecordBase<DatabaseInfo>.FindFirst(); }
        }

        [PrimaryKey(PrimaryKeyType.Identity, "DatabaseInfoID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        [Property]
        public virtual int Version { get; set; }

    }
}
