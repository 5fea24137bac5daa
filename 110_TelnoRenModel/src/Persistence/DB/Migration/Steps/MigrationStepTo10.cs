/*
 * Rebuilds the Session table through an untyped temporary backup, giving its columns declared
 * types and making SessionID a non-null primary key. The final copy renames Student to StudentID
 * by position.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo10 : MigrationSimpleStep
	{
		public MigrationStepTo10(DB.NativeSQL.NativeDB db)
			: base(db, 9, SQL)
		{ }

		private const string SQL = @"
CREATE TEMPORARY TABLE Session_backup(SessionID, Date, Name, Student);
INSERT INTO Session_backup SELECT SessionID, Date, Name, Student FROM Session;
DROP TABLE Session;
CREATE TABLE Session (SessionID  integer not null, Date DATETIME, Name TEXT, StudentID INTEGER , primary key (SessionID));
INSERT INTO Session SELECT SessionID, Date, Name, Student FROM Session_backup;
DROP TABLE Session_backup;";

	}
}
