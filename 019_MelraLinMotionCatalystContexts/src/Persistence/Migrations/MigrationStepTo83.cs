using MotionCatalyst.Logging;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 83: Align device bookkeeping schema with SessionDataContext.
///
/// Earlier versions of this app shipped TestSetActivity/TestSetActivityMetrics with
/// SQLite primary-key constraints named <c>TestSetActivityID</c> and a foreign-key
/// column named <c>TestSetID</c>. The runtime model uses <c>Id</c> and <c>TestSetId</c>,
/// so older packaged databases failed reconciliation during startup.
/// </summary>
internal sealed class MigrationStepTo83 : MigrationStepBase
{
    /// <summary>
    /// Starts from version 82.
    /// </summary>
    public MigrationStepTo83(NativeDB db) : base(db, 82)
    {
        // Empty
    }

    /// <summary>
    /// Both parts first check that the target table or column exists, so the step can run on
    /// databases that were partly repaired already, or that lack TestSetActivity.
    /// </summary>
    protected override void MigrationScript()
    {
        if (DB.CheckIfTableExists("TestSetActivity"))
        {
            RenameColumnIfNeeded("TestSetActivity", "TestSetActivityID", "Id");
            RenameColumnIfNeeded("TestSetActivity", "TestSetID", "TestSetId");
        }

        // The name is compared without case, so an existing 'stationid' counts as present. Without
        // that, adding the column would fail on a duplicate name.
        if (DB.CheckIfTableExists("Take") && !DB.CheckIfColumnExists("Take", "StationId", System.StringComparer.OrdinalIgnoreCase))
        {
            Log.Model.Info("MigrationStepTo83: Adding StationId column to Take table.");
            DB.ExecuteNonQuery("ALTER TABLE Take ADD COLUMN StationId TEXT;");
        }
    }

    private void RenameColumnIfNeeded(string table, string oldColumn, string newColumn)
    {
        bool hasOld = DB.CheckIfColumnExists(table, oldColumn, System.StringComparer.OrdinalIgnoreCase);
        bool hasNew = DB.CheckIfColumnExists(table, newColumn, System.StringComparer.OrdinalIgnoreCase);

        // The method does nothing when the old column is absent or the new one already exists.
        // This keeps the step rerunnable and avoids renaming a column onto a name that is taken.
        if (!hasOld || hasNew)
        {
            return;
        }

        Log.Model.Info($"MigrationStepTo83: Renaming {table}.{oldColumn} to {newColumn}.");
        // The table and column names are placed straight into the SQL text; only the fixed string
        // literals in this class are passed in.
        DB.ExecuteNonQuery($"ALTER TABLE {table} RENAME COLUMN {oldColumn} TO {newColumn};");
    }
}
