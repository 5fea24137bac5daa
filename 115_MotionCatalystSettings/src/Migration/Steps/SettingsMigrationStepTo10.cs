/*
 * Changes no settings and saves nothing; it only logs that migration step 10 ran.
 */
namespace MotionCatalyst.Settings.Migration.Steps;

using MotionCatalyst.Logging;

public sealed class SettingsMigrationStepTo10 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        Log.Model.Info("Migration step 10: PlateVersionByDeviceSerial field present (no data migration; XmlSerializer defaults to empty list)");
    }
}
