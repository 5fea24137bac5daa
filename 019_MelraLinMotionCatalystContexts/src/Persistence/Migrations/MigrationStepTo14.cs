/*
 * Creates a Club table seeded with one Default row of type 7. It then rebuilds Take with a ClubID
 * column: the rows are copied to Take_Backup, Take is recreated and the rows are copied back.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Normalize Take Table
    /// Migration #14 - MotionCatalyst 0.5.0
    /// </summary>
    internal sealed class MigrationStepTo14 : MigrationSimpleStep
    {
        private const string SQL = @"
CREATE TABLE Club (ClubID integer not null, Name TEXT, Type INTEGER, primary key (ClubID));
INSERT INTO Club (Name, Type) VALUES ( 'Default', 7);
CREATE TABLE Take_Backup (TakeID integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, Rating INTEGER, SessionID integer, primary key (TakeID));
INSERT INTO Take_Backup SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, Rating, SessionID from Take;
ALTER TABLE Take_Backup ADD Club INTEGER;
DROP TABLE Take;
CREATE TABLE Take (TakeID integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, Rating INTEGER, SessionID integer, ClubID INTEGER, primary key (TakeID));
INSERT INTO Take SELECT TakeID, Favorite, Comment, Date, TakeTypeEnum, Rating, SessionID, Club FROM Take_Backup;
UPDATE Take SET ClubID = 1;
DROP TABLE Take_Backup;";


        public MigrationStepTo14(NativeDB db) : base(
            db,
            13,
            SQL)
        {
        }
    }
}
