using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 86: Take.HandednessOverride nullable column for
/// audit captures where the launch monitor was positioned on the opposite side
/// of one or more golfers (field-test footage being one use case).
///
/// Resolution order at the instructor UI binding layer:
///   1. Take.HandednessOverride (this step)
///   2. StudentSport.WingOverride (future, per-sport)
///   3. Student.Handedness (current default)
///
/// Default null preserves current behavior. Set explicitly to Left/Right to flip
/// the presented skeleton mirror, joint labels (Lead/Trail), and force vectors.
/// Recorded shots are unaffected - this only influences presentation.
/// </summary>
internal sealed class MigrationStepTo86 : MigrationStepBase
{
    /// <summary>
    /// Starts from version 85.
    /// </summary>
    public MigrationStepTo86(NativeDB db) : base(db, 85)
    {
        // Empty
    }

    protected override void MigrationScript()
    {
        // The column is nullable with no default, so existing takes get NULL. Unlike the other
        // steps, this does not check that the Take table exists, so a database without Take fails
        // here.
        AddColumnIfMissing("Take", "HandednessOverride", "INTEGER NULL");
    }

    private void AddColumnIfMissing(string table, string column, string type)
    {
        if (!DB.CheckIfColumnExists(table, column))
        {
            DB.ExecuteNonQuery($"ALTER TABLE {table} ADD COLUMN {column} {type};");
        }
    }
}
