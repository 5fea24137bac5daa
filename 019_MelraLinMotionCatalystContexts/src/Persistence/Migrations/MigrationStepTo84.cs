using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MotionCatalyst.Logging;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 84 (off-schema hotfix): rename Student.IsLeftHanded to
/// Student.Handedness. Earlier v4 production/demo databases shipped without this rename
/// - their Student table still had IsLeftHanded as INTEGER. The model has always been
/// EntityHand?, so it tried to insert "Left"/"Right" strings into an INTEGER column,
/// logging SQLiteException on every demo group save and SQLEntityStore.RollbackTransaction.
/// This step renames the column in place so saves stop throwing.
/// </summary>
internal sealed class MigrationStepTo84 : MigrationStepBase
{
    /// <summary>
    /// Starts from version 83.
    /// </summary>
    public MigrationStepTo84(NativeDB db) : base(db, 83)
    {
    }

    protected override void MigrationScript()
    {
        // A database without a Student table is left as it is, and the step still counts as done.
        if (!DB.CheckIfTableExists("Student")) return;

        bool hasIsLeftHanded = DB.CheckIfColumnExists("Student", "IsLeftHanded", System.StringComparer.OrdinalIgnoreCase);
        bool hasHandedness = DB.CheckIfColumnExists("Student", "Handedness", System.StringComparer.OrdinalIgnoreCase);

        // The rename only happens when the old column is there and the new one is not. Running it
        // again, or on a database that already has Handedness, changes nothing. The column keeps
        // its declared INTEGER type after the rename; SQLite's type affinity still stores text
        // values in it.
        if (hasIsLeftHanded && !hasHandedness)
        {
            Log.Model.Info("MigrationStepTo84: Renaming Student.IsLeftHanded to Handedness.");
            DB.ExecuteNonQuery("ALTER TABLE Student RENAME COLUMN IsLeftHanded TO Handedness;");
        }
    }
}
