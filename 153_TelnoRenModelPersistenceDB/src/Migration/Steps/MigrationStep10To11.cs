/*
 * Rebuilds the Take table so that its Session column becomes SessionID, copying every row out to
 * Take_backup and back again.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    internal class MigrationStep10To11 : MigrationSimpleStep
    {
        /// <summary>
        /// The backup must be filled before DROP TABLE Take runs. Values land by position, not by
        /// name, so Session in the last SELECT fills SessionID, the eighth column of the new table.
        /// </summary>
        private const string SQL =
@"
CREATE TABLE Take_backup (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, ClubTypeEnum INTEGER, Rating INTEGER, Session INTEGER, primary key (TakeID));
INSERT INTO Take_backup SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, ClubTypeEnum, Rating, Session FROM Take;
DROP TABLE Take;
CREATE TABLE Take (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, ClubTypeEnum INTEGER, Rating INTEGER, SessionID INTEGER, primary key (TakeID));
INSERT INTO Take SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, ClubTypeEnum, Rating, Session FROM Take_backup;
DROP TABLE Take_backup;";

        public MigrationStep10To11(NativeDB db) : base(db, 10, SQL) {}
    }
}
