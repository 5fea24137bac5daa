/*
 * Adds the group tables: SGroup for groups with a name and instructor, StudentGroup linking group
 * ids to student ids, and GroupSession. Each take gains a GroupSessionID column, which is NULL for
 * existing rows.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Add tables for sessions.
    /// Migration #20 - MotionCatalyst 0.5.7
    /// </summary>
    internal sealed class MigrationStepTo20 : MigrationSimpleStep
    {
        private const string SQL = @"
CREATE TABLE SGroup(GroupID integer not null, Name TEXT, InstructorID integer, primary key (GroupID));
CREATE TABLE StudentGroup(GroupID integer not null, StudentID integer not null);
CREATE Table GroupSession(GroupSessionID integer not null, Date TEXT, Name TEXT, StudentGroupID integer, primary key(GroupSessionID));
ALTER TABLE Take ADD GroupSessionID INTEGER;";


        public MigrationStepTo20(NativeDB db) : base(
            db,
            19,
            SQL)
        {
        }
    }
}
