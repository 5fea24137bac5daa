/*
 * Adds VideoClip.CcmAppliedDuringCapture and ForceVectorCalibration.VideoRotation only where they
 * are missing, so rerunning it on a database that already has them changes nothing.
 */
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 88: adds VideoClip.CcmAppliedDuringCapture and
/// ForceVectorCalibration.VideoRotation when they are not present yet.
/// </summary>
internal sealed class MigrationStepTo88 : MigrationStepBase
{
    public MigrationStepTo88(NativeDB db) : base(db, 87)
    {
    }

    protected override void MigrationScript()
    {
        AddColumnIfMissing("VideoClip", "CcmAppliedDuringCapture", "INTEGER NULL");
        // SQLite fills existing rows with the default when adding a column, so existing
        // calibrations read 0 while clips stay NULL.
        AddColumnIfMissing("ForceVectorCalibration", "VideoRotation", "INTEGER DEFAULT 0");
    }

    private void AddColumnIfMissing(string table, string column, string type)
    {
        // The check ignores case, matching SQLite's case-insensitive column names.
        if (!DB.CheckIfColumnExists(table, column, System.StringComparer.OrdinalIgnoreCase))
        {
            DB.ExecuteNonQuery($"ALTER TABLE {table} ADD COLUMN {column} {type};");
        }
    }
}
