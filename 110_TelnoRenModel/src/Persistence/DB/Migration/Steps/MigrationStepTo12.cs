/*
 * Renames the Student table's Instructor column to InstructorID, keeping every other column and
 * row, by copying through a regular Student_backup table that is dropped at the end.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	internal class MigrationStepTo12 : MigrationSimpleStep
	{
		public MigrationStepTo12(DB.NativeSQL.NativeDB db)
			: base(db, 11, SQL)
		{
		}

		/// <summary>
		/// The copy back is positional: the backup's Instructor column is the last in its SELECT
		/// list, so it feeds InstructorID, the last column of the new table.
		/// </summary>
		private const string SQL = @"
CREATE TABLE Student_backup (StudentID  integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, Instructor INTEGER, primary key (StudentID));
INSERT INTO Student_backup SELECT StudentID, Address2, Address3, FirstName, LastName, BirthYear, Handicap, Phone, Email, Address, Info, IsLinks, Instructor FROM Student;
DROP TABLE Student;
CREATE TABLE Student (StudentID integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, InstructorID INTEGER, primary key (StudentID));
INSERT INTO Student SELECT StudentID, Address2, Address3, FirstName, LastName, BirthYear, Handicap, Phone, Email, Address, Info, IsLinks, Instructor FROM Student_backup;
DROP TABLE Student_backup;";

	}
}
