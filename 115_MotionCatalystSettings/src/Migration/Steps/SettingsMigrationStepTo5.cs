/*
 * Turns UseAxioForce on whatever its stored value and saves the general settings. The log entry
 * follows a successful save, and any failure is logged and rethrown.
 */
namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using MotionCatalyst.Logging;

public sealed class SettingsMigrationStepTo5 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        try
        {
            var general = settingsModel.General;
            general.UseAxioForce = true;

            general.Save();

            Log.Model.Info("Migrated UseAxioForce setting to enabled");
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to migrate UseAxioForce setting");
            throw;
        }
    }
}
