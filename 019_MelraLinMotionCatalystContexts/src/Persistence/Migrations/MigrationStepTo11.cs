/*
 * Rebuilds the Take table to rename its Session column to SessionID, keeping every other column,
 * its type and TakeID as primary key.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo11 : MigrationSimpleStep
    {
        /// <summary>
        /// The column lists include Comment and ClubTypeEnum, so this script fails unless the step
        /// that adds them to Take has already run. Take_backup is an ordinary table rather than a
        /// temporary one, and the last statement removes it.
        /// </summary>
        private const string SQL = """

                                 CREATE TABLE Take_backup (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, ClubTypeEnum INTEGER, Rating INTEGER, Session INTEGER, primary key (TakeID));
                                 INSERT INTO Take_backup SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, ClubTypeEnum, Rating, Session FROM Take;
                                 DROP TABLE Take;
                                 CREATE TABLE Take (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, ClubTypeEnum INTEGER, Rating INTEGER, SessionID INTEGER, primary key (TakeID));
                                 INSERT INTO Take SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, ClubTypeEnum, Rating, Session FROM Take_backup;
                                 DROP TABLE Take_backup;
                                 """;

        public MigrationStepTo11(NativeDB db) : base(db, 10, SQL) {}
    }
}
