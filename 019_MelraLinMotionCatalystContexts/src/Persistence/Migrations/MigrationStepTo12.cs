/*
 * Rebuilds the Student table to rename its Instructor column to InstructorID, leaving all other
 * columns, their types and the StudentID primary key as they were.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo12 : MigrationSimpleStep
    {
        /// <summary>
        /// Rows go from Student into Student_backup and then back into the recreated table. Because
        /// INSERT ... SELECT maps columns by position, the thirteenth value, read as Instructor,
        /// fills InstructorID. The three column lists must keep the same order so that each value
        /// returns to its own column.
        /// </summary>
        private const string SQL = """

                                 CREATE TABLE Student_backup (StudentID  integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, Instructor INTEGER, primary key (StudentID));
                                 INSERT INTO Student_backup SELECT StudentID, Address2, Address3, FirstName, LastName, BirthYear, Handicap, Phone, Email, Address, Info, IsLinks, Instructor FROM Student;
                                 DROP TABLE Student;
                                 CREATE TABLE Student (StudentID integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, InstructorID INTEGER, primary key (StudentID));
                                 INSERT INTO Student SELECT StudentID, Address2, Address3, FirstName, LastName, BirthYear, Handicap, Phone, Email, Address, Info, IsLinks, Instructor FROM Student_backup;
                                 DROP TABLE Student_backup;
                                 """;

        public MigrationStepTo12(NativeDB db) : base(db, 11, SQL) {}
    }
}
