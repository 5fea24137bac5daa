/*
 * Renames columns of Student and Instructor by editing their stored CREATE TABLE text rather than
 * rebuilding the tables. Each definition is read from SQLITE_MASTER, altered by string
 * replacement, written back under writable_schema, and followed by a schema_version bump and an
 * integrity check. Existing row data is not rewritten; only the declared names and the added
 * NULL-only CHECK constraints change.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using System;
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 48
    /// </summary>
    internal sealed class MigrationStepTo48 : MigrationStepBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo48"/> class.
        /// </summary>
        public MigrationStepTo48(NativeDB db) : base(db, 47)
        {
        }

        /// <summary>
        /// Migrations step to 48
        /// </summary>
        protected override void MigrationScript()
        {
            // get the version, then the table defs
            var sv = (long)this.DB.ExecuteScalar("PRAGMA schema_version;");

            var student = this.GetTableDefinition("Student");
            // Replace needs the exact text, including the leading space; if that text is absent,
            // the definition is left unchanged.
            student = student.Replace(" Info TEXT", " NotUsed1 TEXT CHECK(NotUsed1 IS NULL)");

            var instructor = this.GetTableDefinition("Instructor");
            instructor = instructor.Replace(" Email TEXT", " NotUsed2 TEXT CHECK(NotUsed2 IS NULL)");
            instructor = instructor.Replace(" LastName TEXT", " NotUsed3 TEXT CHECK(NotUsed3 IS NULL)");
            instructor = instructor.Replace(" PhoneNumber TEXT", " NotUsed4 TEXT CHECK(NotUsed4 IS NULL)");
            instructor = instructor.Replace(" Facility INTEGER", " NotUsed5 INTEGER CHECK(NotUsed5 IS NULL)");

            this.DB.ExecuteNonQuery("PRAGMA writable_schema = TRUE");

            this.SetTableDefinition("Student", student);
            this.SetTableDefinition("Instructor", instructor);

            // Bumping the schema_version read at the start (e.g. 12 to 13) makes SQLite reload the
            // edited schema rather than keep using its cached copy.
            this.DB.ExecuteScalar($"PRAGMA schema_version = {sv + 1};");
            this.DB.ExecuteNonQuery("PRAGMA writable_schema = FALSE");

            var x = this.DB.ExecuteQueryToStrings("PRAGMA integrity_check(1)");
            // integrity_check(1) returns at most one message, and that message is 'ok' when
            // nothing is found.
            if (x.Count > 0 && x[0] != "ok")
            {
                throw new InvalidOperationException("MigrationStepTo48 " + x[0]);
            }
        }

        private static string Quote(string value)
        {
            // Doubles single quotes so the text fits inside a '...' literal; null stays null.
            return value?.Replace("'", "''");
        }

        private string GetTableDefinition(string table)
        {
            return (string)this.DB.ExecuteScalar(
                 "SELECT sql FROM SQLITE_MASTER WHERE type = 'table' AND name = '" + Quote(table) + "';");
        }

        private void SetTableDefinition(string table, string newDefinition)
        {
            this.DB.ExecuteNonQuery(
                $"UPDATE SQLITE_MASTER SET sql='{Quote(newDefinition)}' WHERE type = 'table' AND name = '{Quote(table)}';");
        }
    }
}
