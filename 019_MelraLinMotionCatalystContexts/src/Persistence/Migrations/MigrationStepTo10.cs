/*
 * Rebuilds the Session table to rename its Student column to StudentID and to give each column a
 * declared type. The rows pass through a temporary backup table on the way.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo10 : MigrationSimpleStep
    {
        /// <summary>
        /// The final SELECT still reads Student from the backup, because the positional copy is
        /// what moves those values into StudentID.
        /// </summary>
        private const string SQL = """

                                 CREATE TEMPORARY TABLE Session_backup(SessionID, Date, Name, Student);
                                 INSERT INTO Session_backup SELECT SessionID, Date, Name, Student FROM Session;
                                 DROP TABLE Session;
                                 CREATE TABLE Session (SessionID  integer not null, Date DATETIME, Name TEXT, StudentID INTEGER , primary key (SessionID));
                                 INSERT INTO Session SELECT SessionID, Date, Name, Student FROM Session_backup;
                                 DROP TABLE Session_backup;
                                 """;

        public MigrationStepTo10(NativeDB db) : base(db, 9, SQL) {}
    }
}
