namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Logging;

/// <summary>
/// Migration step 9: Migrates AxioForce ClockSyncMode from SendAtStartOfStream to NtpSync
/// as the new default clock synchronization mode.
/// </summary>
public sealed class SettingsMigrationStepTo9 : SettingsMigrationStep
{
    /// <summary>
    /// Forces every non-NtpSync mode to NtpSync, not just SendAtStartOfStream. Hardware settings
    /// are saved only when the mode actually changed.
    /// </summary>
    protected override void Execute(ISettingsModel settingsModel)
    {
        try
        {
            var axioSettings = settingsModel.Hardware.SensorPlate.AxioForce;
            
            // Migrate to NtpSync as the new default
            if (axioSettings.ClockSyncMode != AxioForceClockSyncMode.NtpSync)
            {
                var oldMode = axioSettings.ClockSyncMode;
                axioSettings.ClockSyncMode = AxioForceClockSyncMode.NtpSync;
                settingsModel.Hardware.Save();
                
                Log.Model.Info($"Migrated AxioForce ClockSyncMode from {oldMode} to NtpSync");
            }
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to migrate AxioForce ClockSyncMode");
            throw;
        }
    }
}
