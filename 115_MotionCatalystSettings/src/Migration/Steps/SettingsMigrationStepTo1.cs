using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace MotionCatalyst.Settings.Migration.Steps;

/// <summary>
/// Fix for invalid/wrong device layouts
/// </summary>
public sealed class SettingsMigrationStepTo1 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        try
        {
            // Fix invalid device layouts FIRST (before touching sensor plate version)
            FixInvalidDeviceLayouts(settingsModel);

            // Fix invalid sensor plate version (after device layouts are established)
            FixInvalidSensorPlateVersion(settingsModel);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to execute settings migration to fix invalid settings");

            // Rethrown so the manager reports the failure and stops the pass.
            throw;
        }
    }

    private static void FixInvalidDeviceLayouts(ISettingsModel settingsModel)
    {
        var invalidLayouts = new List<DeviceLayoutSetting>();

        foreach (var layout in settingsModel.DeviceLayout.Layouts)
        {
            // A layout with an empty id can never match an active or station layout id, so it is
            // removed.
            if (layout.DeviceLayoutId == Guid.Empty)
            {
                invalidLayouts.Add(layout);
            }
        }

        if (invalidLayouts.Count > 0)
        {
            foreach (var invalidLayout in invalidLayouts)
            {
                settingsModel.DeviceLayout.Layouts.Remove(invalidLayout);
            }

            // Saved only when something was removed.
            settingsModel.DeviceLayout.Save();

            Log.Model.Info(
                $"Fixed invalid device layouts: removed {invalidLayouts.Count} layouts with empty GUID"
            );
        }
    }

    private static void FixInvalidSensorPlateVersion(ISettingsModel settingsModel)
    {
        // Get all known valid sensor plate versions
        var knownVersions = SensorPlateVersions.AllKnownVersions.Select(v => v.Version);

        int currentVersion = settingsModel.Hardware.SensorPlateVersion;

        // Only replace a version that is set and not a known one
        if (currentVersion != 0 && !knownVersions.Contains(currentVersion))
        {
            int defaultVersion = 0; // It is necessary to wait for the detection by the user

            Log.Model.Warn(
                $"Invalid sensor plate version found [{currentVersion}], changing to [{defaultVersion}]."
            );

            // currentVersion differs from defaultVersion here, so the default comparison always writes.
            settingsModel.Hardware.UpdateAndSaveIfNeeded(
                h => h.SensorPlateVersion,
                defaultVersion,
                // Whatever value might be stored, overwrite it
                comparer: null
            );

            // Log the fix
            Log.Model.Info(
                $"Fixed invalid sensor plate version: changed from {currentVersion} to {defaultVersion}"
            );
        }
    }
}
