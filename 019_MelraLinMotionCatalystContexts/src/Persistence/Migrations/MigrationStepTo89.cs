using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using TelnoRen.Installation;
using StringComparer = System.StringComparer;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 89: v4-alignment repair (CalDev pass 2).
///
/// Aligns the v5 schema with v4's current model so v4 and v5 share the same
/// SQLite database. v4 already shipped these columns at lower migration
/// versions (74/87/88); v5 catches up.
///
/// ForceVectorCalibration columns (from v4 mig 88):
///   VideoRotation - rotation baked into the calibration frame
///                   (0=None, 90=CW, 180=Inverted, 270=CCW).
///
/// VideoClip columns (v4 from migs 69 and 74):
///   CcmAppliedDuringCapture - CCM state at capture (NULL = legacy unknown).
///   Frame0AbsoluteTimeUs    - Frame 0's absolute time on the phone clock (FFmpeg gptime).
///   TriggerReceivedPhoneTimeUs - phone-clock receive time of the trigger packet.
///   TriggerDesktopTimeUs    - desktop-clock send time of the trigger packet.
///   PhoneMinusDesktopOffsetUs  - derived phone <-> desktop clock translation.
///   PtsSystemOffsetUs       - FFmpeg-only bias correction.
///   OffsetUncertaintyUs     - half-RTT estimate of offset uncertainty.
///   ClockSkewPpm            - drift correction (bundle triggers + CC enabled).
/// </summary>
internal sealed class MigrationStepTo89 : MigrationStepBase
{
    /// <summary>
    /// Starts from version 88.
    /// </summary>
    public MigrationStepTo89(NativeDB db) : base(db, 88)
    {
    }

    protected override void MigrationScript()
    {
        // Step 88 may have added VideoRotation already, and every add here is skipped when the
        // column exists. This step checks that each table exists first, because step 88 did not.
        if (DB.CheckIfTableExists("ForceVectorCalibration"))
        {
            AddColumnIfMissing("ForceVectorCalibration", "VideoRotation", "INTEGER DEFAULT 0");
        }

        // If VideoClip is missing, all the clip timing columns are skipped, but the
        // ForceVectorCalibration change above still applies.
        if (!DB.CheckIfTableExists("VideoClip"))
        {
            return;
        }

        AddColumnIfMissing("VideoClip", "CcmAppliedDuringCapture", "INTEGER NULL");
        AddColumnIfMissing("VideoClip", "Frame0AbsoluteTimeUs", "INTEGER NULL");
        AddColumnIfMissing("VideoClip", "TriggerReceivedPhoneTimeUs", "INTEGER NULL");
        AddColumnIfMissing("VideoClip", "TriggerDesktopTimeUs", "INTEGER NULL");
        AddColumnIfMissing("VideoClip", "PhoneMinusDesktopOffsetUs", "INTEGER NULL");
        AddColumnIfMissing("VideoClip", "PtsSystemOffsetUs", "INTEGER NULL");
        AddColumnIfMissing("VideoClip", "OffsetUncertaintyUs", "INTEGER NULL");
        // This is the only REAL column, since it holds a skew in parts per million. The other
        // timing values are whole microsecond counts.
        AddColumnIfMissing("VideoClip", "ClockSkewPpm", "REAL NULL");
    }

    private void AddColumnIfMissing(string table, string column, string type)
    {
        if (!DB.CheckIfColumnExists(table, column, StringComparer.OrdinalIgnoreCase))
        {
            DB.ExecuteNonQuery($"ALTER TABLE {table} ADD COLUMN {column} {type};");
        }
    }
}
