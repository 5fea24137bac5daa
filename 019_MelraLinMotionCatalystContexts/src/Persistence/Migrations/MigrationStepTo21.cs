/*
 * Renames the group tables: membership rows move from StudentGroup to StudentGroup_Student, and
 * the group definitions move from SGroup into a recreated StudentGroup. Membership must be copied
 * out before StudentGroup is dropped, since the name is reused.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Split Group id
    /// Migration #21 - MotionCatalyst 0.5.7
    /// </summary>
    internal sealed class MigrationStepTo21 : MigrationSimpleStep
    {
        private const string SQL = @"
                CREATE TABLE StudentGroup_Student(GroupID integer not null, StudentID integer not null);
                INSERT INTO StudentGroup_Student SELECT GroupID, StudentID FROM StudentGroup;
                DROP TABLE StudentGroup;

                CREATE TABLE StudentGroup(GroupID integer not null, Name TEXT, InstructorID integer, primary key (GroupID));
                INSERT INTO StudentGroup SELECT GroupID, Name, InstructorID FROM SGroup;
                DROP TABLE SGroup;
                ";


        public MigrationStepTo21(NativeDB db) : base(db, 20, SQL) { }
    }
}
