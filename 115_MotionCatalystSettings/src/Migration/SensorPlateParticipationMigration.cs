using MotionCatalyst.Settings.Program;

namespace MotionCatalyst.Settings.Migration;

/// <summary>
/// Sets the station's sensor plate participation to disabled once, when no valid
/// sensor plate version is configured.
/// </summary>
public static class SensorPlateParticipationMigration
{
    /// <summary>
    /// Applies the catch-up once: a no-op after
    /// <see cref="StationSettings.SensorPlateParticipationDefaultApplied"/>.
    /// Callers own ordering: this must run after the station settings are loaded.
    /// </summary>
    public static void Apply(ISettingsModel settingsModel)
    {
        var stationSettings = settingsModel.Station;

        if (stationSettings.SensorPlateParticipationDefaultApplied)
        {
            return;
        }

        // Only turns participation off. A valid version leaves the stored participation untouched.
        if (!HasValidSensorPlateConfiguration(settingsModel))
        {
            stationSettings.UpdateAndSaveIfNeeded(
                s => s.SensorPlateParticipation,
                SensorPlateParticipationSetting.Disabled
            );
        }

        // The flag is set even when participation did not change, so the check runs once per
        // installation.
        stationSettings.UpdateAndSaveIfNeeded(
            s => s.SensorPlateParticipationDefaultApplied,
            true
        );
    }

    private static bool HasValidSensorPlateConfiguration(ISettingsModel settingsModel)
    {
        var version = settingsModel.Hardware.SensorPlateVersion;

        // Zero means no version chosen yet and counts as invalid, as do versions not in the known
        // list.
        return version != 0
            && MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersions.AllKnownVersions
                .Any(v => v.Version == version);
    }
}
