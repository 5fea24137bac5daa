/*
 * Rebuilds the Student table so that its Instructor column becomes InstructorID, moving all rows
 * through Student_backup and dropping that table afterwards.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    internal class MigrationStep11To12 : MigrationSimpleStep
    {
        /// <summary>
        /// The 13 columns are copied by position, so Instructor, last in the final SELECT, fills
        /// InstructorID, last in the new table. Adding or reordering a column means changing all
        /// four column lists together, or values shift into the wrong columns.
        /// </summary>
        private const string SQL =
@"
CREATE TABLE Student_backup (StudentID  integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, Instructor INTEGER, primary key (StudentID));
INSERT INTO Student_backup SELECT StudentID, Address2, Address3, FirstName, LastName, BirthYear, Handicap, Phone, Email, Address, Info, IsLinks, Instructor FROM Student;
DROP TABLE Student;
CREATE TABLE Student (StudentID integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, InstructorID INTEGER, primary key (StudentID));
INSERT INTO Student SELECT StudentID, Address2, Address3, FirstName, LastName, BirthYear, Handicap, Phone, Email, Address, Info, IsLinks, Instructor FROM Student_backup;
DROP TABLE Student_backup;";

        public MigrationStep11To12(NativeDB db) : base(db, 11, SQL) {}
    }
}
