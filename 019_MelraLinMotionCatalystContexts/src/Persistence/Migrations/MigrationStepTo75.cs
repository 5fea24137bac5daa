/*
 * Renames MotionCapture's BvhFilePath column to DataFilePath in place, keeping stored values;
 * queries must use the new name.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo75(NativeDB db) : MigrationSimpleStep(db, 74, Sql)
{
    private const string Sql = @"
        -- Step 1: Rename the BvhFilePath column to DataFilePath to reflect the new filetype
        ALTER TABLE MotionCapture RENAME COLUMN BvhFilePath TO DataFilePath;
";
}
