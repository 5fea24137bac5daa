/*
 * Adds a Gender column to Student by rebuilding the table rather than altering it. Rows are copied
 * to a temporary table, Student is dropped and recreated with the extra column, the rows are
 * copied back, and the temporary table is dropped. Existing students end up with a NULL Gender
 * because the copy-back names every column except Gender.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo76(NativeDB db) : MigrationSimpleStep(db, 75, Sql)
{
    /// <summary>
    /// Foreign key enforcement is switched off before the rebuild because, in SQLite, dropping a
    /// table that other tables reference runs their foreign key checks and actions, which could
    /// fail or change rows; it is switched back on as the last statement. Both indexes are created
    /// again at the end because dropping Student also drops its indexes. The copy-back lists
    /// columns by name on both sides, so the new column's position in the table definition does not
    /// shift any values.
    /// </summary>
    private const string Sql = @"
        -- Add Gender column to student

        PRAGMA foreign_keys = 0;

        CREATE TABLE sqlitestudio_temp_table AS SELECT * FROM Student;

        DROP TABLE Student;

        CREATE TABLE Student (
            StudentID       INTEGER NOT NULL,
            Address         TEXT,
            Address2        TEXT,
            Address3        TEXT,
            BirthYear       TEXT,
            Email           TEXT,
            FirstName       TEXT,
            Handicap        TEXT,
            IsLinks         INTEGER,
            LastName        TEXT,
            Phone           TEXT,
            FootLengthMm    INTEGER,
            CenterOfMassXMm INTEGER,
            CenterOfMassYMm INTEGER,
            CenterOfMassZMm INTEGER,
            ReadOnly        INTEGER,
            InstructorID    INTEGER,
            Gender          INTEGER,
            PRIMARY KEY (
                StudentID
            )
        );

        INSERT INTO Student (
                                StudentID,
                                Address,
                                Address2,
                                Address3,
                                BirthYear,
                                Email,
                                FirstName,
                                Handicap,
                                IsLinks,
                                LastName,
                                Phone,
                                FootLengthMm,
                                CenterOfMassXMm,
                                CenterOfMassYMm,
                                CenterOfMassZMm,
                                ReadOnly,
                                InstructorID
                            )
                            SELECT StudentID,
                                   Address,
                                   Address2,
                                   Address3,
                                   BirthYear,
                                   Email,
                                   FirstName,
                                   Handicap,
                                   IsLinks,
                                   LastName,
                                   Phone,
                                   FootLengthMm,
                                   CenterOfMassXMm,
                                   CenterOfMassYMm,
                                   CenterOfMassZMm,
                                   ReadOnly,
                                   InstructorID
                              FROM sqlitestudio_temp_table;

        DROP TABLE sqlitestudio_temp_table;

        CREATE INDEX IDX_Student_FirstNameLastName ON Student (
            FirstName,
            LastName
        );

        CREATE INDEX IDX_Student_InstructorID ON Student (
            InstructorID
        );

        PRAGMA foreign_keys = 1;
";
}
