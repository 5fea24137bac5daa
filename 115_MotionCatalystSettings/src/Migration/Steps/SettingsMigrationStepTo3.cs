/*
 * Copies the single force-vector and pressure-distribution visibility flags into their separate
 * live and playback flags, so both modes keep the earlier choice. The general settings are then
 * saved. The old flags are read but not cleared. Errors are logged and rethrown.
 */
namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using MotionCatalyst.Logging;

public sealed class SettingsMigrationStepTo3 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        try
        {
            var general = settingsModel.General;
            
            // Migrate ShowForceVectors to new live/playback specific properties
            bool showForceVectors = general.ForceVectors.ShowForceVectors;
            general.ForceVectors.ShowForceVectorsLive = showForceVectors;
            general.ForceVectors.ShowForceVectorsPlayback = showForceVectors;
            
            // Migrate ShowPressureDistribution to new live/playback specific properties
            bool showPressureDistribution = general.PressureDistribution.ShowPressureDistribution;
            general.PressureDistribution.ShowPressureDistributionLive = showPressureDistribution;
            general.PressureDistribution.ShowPressureDistributionPlayback = showPressureDistribution;

            Log.Model.Info("Migrated ShowForceVectors and ShowPressureDistribution");

            // Saving comes after all four assignments, so an exception in any of them means
            // nothing from this step is saved.
            general.Save();
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to migrate ShowForceVectors  and ShowPressureDistribution");
            throw;
        }
    }
}
