/*
 * Renames the Take table's Session column to SessionID by copying the rows to a typed Take_backup
 * table, dropping and recreating Take, and copying the rows back.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo11 : MigrationSimpleStep
	{
		public MigrationStepTo11(DB.NativeSQL.NativeDB db)
			: base(db, 10, SQL)
		{ }

		/// <summary>
		/// The SELECT reads Comment and ClubTypeEnum, so MigrationStepTo09 must have added them
		/// before this script runs.
		/// </summary>
		private const string SQL = @"
CREATE TABLE Take_backup (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, ClubTypeEnum INTEGER, Rating INTEGER, Session INTEGER, primary key (TakeID));
INSERT INTO Take_backup SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, ClubTypeEnum, Rating, Session FROM Take;
DROP TABLE Take;
CREATE TABLE Take (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, ClubTypeEnum INTEGER, Rating INTEGER, SessionID INTEGER, primary key (TakeID));
INSERT INTO Take SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, ClubTypeEnum, Rating, Session FROM Take_backup;
DROP TABLE Take_backup;";
	}
}
