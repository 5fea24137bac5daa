/*
 * Adds a Gender column to Student by rebuilding the table. Rows are copied out to a temporary
 * table, Student is dropped and recreated with the extra column, and the rows are copied back.
 * Because dropping Student also removed its two indexes, both are created again at the end.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo76 : MigrationSimpleStep
    {
        /// <summary>
        /// Foreign key enforcement is turned off for the rebuild so that dropping and recreating
        /// Student does not fire checks or actions from tables that reference it, then turned back
        /// on. CREATE TABLE AS keeps only column names and values, not the primary key or types,
        /// which is why Student is recreated by hand rather than renamed back. The INSERT names
        /// every old column and omits Gender, so each copied row gets NULL there. The order of
        /// steps matters: the data must be copied out before the drop.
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

        public MigrationStepTo76(NativeDB db)
            : base(db, 75, Sql)
        {
        }
    }
}
