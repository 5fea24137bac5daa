/*
 * Rebuilds TestSetActivity with the same column list by renaming it, creating a fresh table,
 * copying the rows and dropping the old copy.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 54
    /// </summary>
    internal class MigrationStepTo54 : MigrationSimpleStep
    {
        /// <summary>
        /// SELECT * depends on the temp table having the same columns in the same order as the new
        /// one, and the rename must come first to free the name for CREATE.
        /// </summary>
        private const string Sql = "ALTER TABLE TestSetActivity RENAME TO TestSetActivity_temp;\r\n" +
                                   "CREATE TABLE TestSetActivity (TestSetActivityID integer not null, TestSetID integer,TestOrder INTEGER,Activity INTEGER,primary key (TestSetActivityID));\r\n" +
                                   "INSERT INTO TestSetActivity SELECT * FROM TestSetActivity_temp; \r\n" +
                                   "DROP TABLE TestSetActivity_temp;\r\n";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo54"/> class.
        /// </summary>
        public MigrationStepTo54(NativeDB db) : base(db, 53, Sql)
        {
        }
    }
}
