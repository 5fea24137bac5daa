namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

/// <summary>
/// MigrationStep 8: Backfill AssignedAtUtc on PlateSlotAssignmentSetting instances
/// where the value is DateTime.MinValue (pre-migration data).
///
/// Idempotent: safe to reapply because it only touches records that are still at
/// DateTime.MinValue — after the first run, all stamped timestamps are non-zero and
/// the guard short-circuits.
/// </summary>
public sealed class SettingsMigrationStepTo8 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        bool anyChanged = false;
        // One timestamp is taken up front so every slot backfilled in this run gets the same
        // value.
        var now = DateTime.UtcNow;

        foreach (var station in settingsModel.Station.Stations)
        {
            foreach (var slot in station.ForcePlateSlots)
            {
                // default(DateTime) is DateTime.MinValue, the value a slot has when its
                // AssignedAtUtc was never set.
                if (slot.AssignedAtUtc == default(DateTime))
                {
                    slot.AssignedAtUtc = now;
                    anyChanged = true;
                }
            }
        }

        if (anyChanged)
        {
            Log.Model.Info($"Migration step 8: backfilled AssignedAtUtc on plate slot assignments");
            settingsModel.Station.Save();
        }
    }
}
