namespace MotionCatalyst.Settings.Migration.Steps;

using System.Linq;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

/// <summary>
/// Migrates station ForcePlateIdentifiers (List&lt;string&gt;) into ForcePlateSlots (List&lt;PlateSlotAssignmentSetting&gt;).
/// Each identifier becomes a slot with DeviceIdentifier set and PositionName empty.
/// </summary>
public sealed class SettingsMigrationStepTo7 : SettingsMigrationStep
{
    /// <summary>
    /// Converts the identifier strings into slot assignments with no layout position and an empty
    /// name, marked as Migrated. Stations that already have slots are left alone, so a rerun
    /// changes nothing.
    /// </summary>
    protected override void Execute(ISettingsModel settingsModel)
    {
        bool changed = false;

        foreach (var station in settingsModel.Station.Stations)
        {
            // Only migrate if ForcePlateSlots is empty but ForcePlateIdentifiers has data
            if (station.ForcePlateSlots.Count == 0 && station.ForcePlateIdentifiers is { Count: > 0 })
            {
                station.ForcePlateSlots = station.ForcePlateIdentifiers
                    .Select(id => new PlateSlotAssignmentSetting
                    {
                        DeviceIdentifier = id,
                        LayoutPositionId = null,
                        PositionName = "",
                        Source = PlateSlotAssignmentSource.Migrated,
                    })
                    .ToList();

                Log.Model.Info($"Migrated {station.ForcePlateIdentifiers.Count} ForcePlateIdentifiers to ForcePlateSlots for station {station.Id}");
                changed = true;
            }
        }

        // Station settings are saved only when at least one station changed.
        if (changed)
        {
            settingsModel.Station.Save();
        }
    }
}
