using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MotionCatalyst.Logging;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 85: CalDev handoff/runtime schema repair.
///
/// CalDev standardizes Student.Handedness as EntityHand? text and adds
/// VideoClip.ClockAnchorUs. Some packaged databases already had the clock-anchor
/// column from the v4 cleanup but lacked this v5 schema bump, so the v5 app cannot
/// reconcile its SQLite schema until these columns exist.
/// </summary>
internal sealed class MigrationStepTo85 : MigrationStepBase
{
    /// <summary>
    /// Starts from version 84.
    /// </summary>
    public MigrationStepTo85(NativeDB db) : base(db, 84)
    {
    }

    protected override void MigrationScript()
    {
        if (DB.CheckIfTableExists("VideoClip"))
        {
            // The column may already exist from an earlier cleanup, so it is added only if
            // missing. This check uses the default name comparison and does not ignore case the
            // way the other steps do.
            AddColumnIfMissing("VideoClip", "ClockAnchorUs", "INTEGER NULL");
        }

        if (DB.CheckIfTableExists("Student"))
        {
            // This repeats the check from step 84 for databases that reached version 84 without
            // the rename. If Handedness already exists, both columns are left alone.
            bool hasIsLeftHanded = DB.CheckIfColumnExists("Student", "IsLeftHanded", System.StringComparer.OrdinalIgnoreCase);
            bool hasHandedness = DB.CheckIfColumnExists("Student", "Handedness", System.StringComparer.OrdinalIgnoreCase);

            if (hasIsLeftHanded && !hasHandedness)
            {
                Log.Model.Info("MigrationStepTo85: Renaming Student.IsLeftHanded to Handedness.");
                DB.ExecuteNonQuery("ALTER TABLE Student RENAME COLUMN IsLeftHanded TO Handedness;");
            }
        }
    }

    private void AddColumnIfMissing(string table, string column, string type)
    {
        if (!DB.CheckIfColumnExists(table, column))
        {
            DB.ExecuteNonQuery($"ALTER TABLE {table} ADD COLUMN {column} {type};");
        }
    }
}
