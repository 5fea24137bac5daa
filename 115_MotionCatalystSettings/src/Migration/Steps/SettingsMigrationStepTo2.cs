/*
 * Moves the legacy default video angle orders, normal and left-handed, into specific orderings
 * through SaveSpecificOrdering. It then clears the legacy values and saves. Each order is first
 * reduced to defined enum values. Any exception is logged as a warning and rethrown.
 */
namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using System.Linq;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

public sealed class SettingsMigrationStepTo2 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        var guiSettings = settingsModel.Gui;
        try
        {
            bool migratedAny = false;
            var defaultOrder = guiSettings.DefaultVideoAnglesOrder;
            if (defaultOrder != null && defaultOrder.Length > 0)
            {
                // Enum.IsDefined drops stored values the enum no longer has; for example, [1, 99,
                // 2] with no member 99 becomes [1, 2].
                var validOrder = defaultOrder.Where(Enum.IsDefined).ToArray();
                if (validOrder.Length > 0)
                {
                    // The same filtered array fills both ordering arguments. The false here sets
                    // this call apart from the left-handed call below, which passes true.
                    guiSettings.SaveSpecificOrdering(false, validOrder, validOrder);
                    migratedAny = true;
                    Log.Model.Info($"Migrated DefaultVideoAnglesOrder with {validOrder.Length} angles to SpecificAngleOrderings");
                }
            }
            var defaultOrderLeftHanded = guiSettings.DefaultVideoAnglesOrderLeftHanded;
            if (defaultOrderLeftHanded != null && defaultOrderLeftHanded.Length > 0)
            {
                var validOrderLeftHanded = defaultOrderLeftHanded.Where(Enum.IsDefined).ToArray();
                if (validOrderLeftHanded.Length > 0)
                {
                    guiSettings.SaveSpecificOrdering(true, validOrderLeftHanded, validOrderLeftHanded);
                    migratedAny = true;
                    Log.Model.Info($"Migrated DefaultVideoAnglesOrderLeftHanded with {validOrderLeftHanded.Length} angles to SpecificAngleOrderings");
                }
            }
            // Clearing and saving happen only if at least one order survived filtering, so empty
            // or wholly invalid legacy orders are left in place and nothing is written.
            if (migratedAny)
            {
                // Clear legacy properties from in-memory settings before next save
                guiSettings.DefaultVideoAnglesOrder = null;
                guiSettings.DefaultVideoAnglesOrderLeftHanded = null;
                guiSettings.Save();
                Log.Model.Info("Video angles migration completed. Saving changes to remove deprecated values from XML.");
            }
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to migrate legacy video angles order settings");
            // Rethrowing lets the caller see that this migration step failed.
            throw;
        }
    }
}
