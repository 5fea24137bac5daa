/*
 * Rebuilds Session through a temporary Session_backup so that Student becomes StudentID, with
 * declared column types and SessionID as primary key.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    internal class MigrationStep9To10 : MigrationSimpleStep
    {
        /// <summary>
        /// Rows return by position, so Student fills StudentID.
        /// </summary>
        private const string SQL =
@"
CREATE TEMPORARY TABLE Session_backup(SessionID, Date, Name, Student);
INSERT INTO Session_backup SELECT SessionID, Date, Name, Student FROM Session;
DROP TABLE Session;
CREATE TABLE Session (SessionID  integer not null, Date DATETIME, Name TEXT, StudentID INTEGER , primary key (SessionID));
INSERT INTO Session SELECT SessionID, Date, Name, Student FROM Session_backup;
DROP TABLE Session_backup;";

        public MigrationStep9To10(NativeDB db) : base(db, 9, SQL) {}
    }
}
