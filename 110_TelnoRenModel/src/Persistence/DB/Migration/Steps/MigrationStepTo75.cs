/*
 * Renames a MotionCapture column in place. Stored values are kept, because the rename changes only
 * the schema.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo75 : MigrationSimpleStep
    {
        private const string Sql = @"
        -- Step 1: Rename the BvhFilePath column to DataFilePath to reflect the new filetype
        ALTER TABLE MotionCapture RENAME COLUMN BvhFilePath TO DataFilePath;
";

        public MigrationStepTo75(NativeDB db)
            : base(db, 74, Sql)
        {
        }
    }
}
