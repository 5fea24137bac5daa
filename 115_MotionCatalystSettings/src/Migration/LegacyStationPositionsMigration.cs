using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Migration.Steps;
using MotionCatalyst.Settings.Program;

namespace MotionCatalyst.Settings.Migration;

/// <summary>
/// Transforms the legacy single device layout into the active station's position map.
/// The active station maps every legacy force plate and pressure pad to the position of the
/// matching row in the active device layout.
/// </summary>
public static class LegacyStationPositionsMigration
{
    /// <summary>
    /// Applies the catch-up once: a no-op after <see cref="StationSettings.LegacyStationPositionsSeeded"/>.
    /// Runs at the end of each settings-migration pass, and also when no migration step is pending.
    /// Callers own ordering: this reads the station settings, so the station settings must be loaded
    /// first. <paramref name="timeProvider"/> stamps the seeded slot assignments; it defaults to
    /// <see cref="TimeProvider.System"/>.
    /// </summary>
    public static void Apply(ISettingsModel settingsModel, TimeProvider? timeProvider = null)
    {
        timeProvider ??= TimeProvider.System;

        // The station settings must already be loaded; every later step reads and writes them.
        var station = settingsModel.Station;

        if (station.LegacyStationPositionsSeeded)
        {
            return;
        }

        // Active layout, looked up by ActiveLayoutId rather than Layouts.First(): a settings
        // directory can hold more than one layout, and the active one is resolved by its id.
        var layout = settingsModel.DeviceLayout.Layouts
            .FirstOrDefault(l => l.DeviceLayoutId == settingsModel.DeviceLayout.ActiveLayoutId);

        // No layout, nothing to seed from — leave the stations as they are and stop
        // re-reading the device layout on every startup.
        if (layout == null)
        {
            // Mark it seeded even without a layout, so later startups skip the lookup instead of
            // retrying forever.
            station.LegacyStationPositionsSeeded = true;

            station.Save();

            return;
        }

        // Only a settings set with at most one station is seeded. With no station, the
        // station migration steps create the default one first.
        if (station.Stations.Count <= 1)
        {
            if (station.Stations.Count == 0)
            {
                // Steps 6 to 8 run here in order to create the default station, so Stations[0]
                // below exists; they may have run before, so each is expected to tolerate a second
                // run.
                new SettingsMigrationStepTo6().Migrate(settingsModel);
                new SettingsMigrationStepTo7().Migrate(settingsModel);
                new SettingsMigrationStepTo8().Migrate(settingsModel);
            }

            // A set with exactly one station is the only case seeded; with two or more this block
            // is skipped and the flag is still set below.
            var stationSetting = station.Stations[0];

            // A station without a device layout adopts the active layout.
            if (stationSetting.DeviceLayoutId == Guid.Empty)
            {
                stationSetting.DeviceLayoutId = layout.DeviceLayoutId;
            }

            // Match the referenced layout exactly: a station that points at another layout keeps
            // its map untouched.
            if (stationSetting.DeviceLayoutId == layout.DeviceLayoutId)
            {
                // All slots seeded in one pass share a single timestamp, taken once here.
                SeedPositions(stationSetting, layout, timeProvider.GetUtcNow().UtcDateTime);
            }
        }

        // Once the map is seeded, or there was no usable station to seed.
        station.LegacyStationPositionsSeeded = true;

        // Saved in every path that reaches here, so the flag persists even when nothing was
        // seeded.
        station.Save();
    }

    private static void SeedPositions(
        StationSetting station,
        DeviceLayoutSetting layout,
        DateTime assignedAtUtc
    )
    {
        // Keys are "{deviceType}.{identifier}", with the device type rendered numerically.
        var forcePlatesByIdentifier = RowsByDeviceIdentifier(
            layout.ForcePlates.Select(fp => (
                (DeviceSettings)fp,
                $"{(int)fp.DeviceType}.{fp.IdentifierInternal}"
            ))
        );

        // Pressure pads are keyed separately from force plates, so the same identifier text can
        // map to one row of each kind.
        var pressurePadsByIdentifier = RowsByDeviceIdentifier(
            layout.PressurePads.Select(pp => (
                (DeviceSettings)pp,
                $"{(int)pp.DeviceType}.{pp.IdentifierInternal}"
            ))
        );

        // A station with no slots and no identifier lists takes its identifiers from the layout.
        // A populated identifier list is kept as it is.
        if (
            station.ForcePlateSlots.Count == 0
            && station.ForcePlateSlotsV2.Count == 0
            && station.PressurePadSlots.Count == 0
            && station.PressurePadSlotsV2.Count == 0
            && !(station.ForcePlateIdentifiers?.Count > 0 || station.PressurePadIdentifiers?.Count > 0)
        )
        {
            // Identifiers come from the keys, so rows skipped for a null identifier or empty
            // position id never reach the station.
            station.ForcePlateIdentifiers = [.. forcePlatesByIdentifier.Keys];
            station.PressurePadIdentifiers = [.. pressurePadsByIdentifier.Keys];
        }

        // Mirror the identifier lists into slots for each device kind that holds no slots yet.
        if (station.ForcePlateSlots.Count == 0 && station.ForcePlateSlotsV2.Count == 0)
        {
            // A null identifier list gives an empty slot list, not an exception; slots start
            // without a position and are filled below.
            station.ForcePlateSlots = SlotsFor(
                station.ForcePlateIdentifiers ?? [],
                assignedAtUtc
            );
        }

        if (station.PressurePadSlots.Count == 0 && station.PressurePadSlotsV2.Count == 0)
        {
            station.PressurePadSlots = SlotsFor(
                station.PressurePadIdentifiers ?? [],
                assignedAtUtc
            );
        }

        // Returns the number of devices filled, not slots: one device with two slots counts once.
        var filled =
            FillMissingPositions(
                station.ForcePlateSlots,
                station.ForcePlateSlotsV2,
                forcePlatesByIdentifier
            )
            + FillMissingPositions(
                station.PressurePadSlots,
                station.PressurePadSlotsV2,
                pressurePadsByIdentifier
            );

        if (filled > 0)
        {
            Log.Model.Info(
                $"Seeded {filled} plate position(s) on station '{station.Name}' from legacy device layout {layout.DeviceLayoutId}"
            );
        }
    }

    /// <summary>
    /// Keys a layout's rows by <c>"{deviceType}.{identifier}"</c>, skipping any row whose
    /// identifier is null or whose position id is <see cref="Guid.Empty"/>. A repeated key
    /// keeps the first row; keys compare case-insensitively.
    /// </summary>
    private static Dictionary<string, DeviceSettings> RowsByDeviceIdentifier(
        IEnumerable<(DeviceSettings Row, string Key)> rows
    )
    {
        // Case-insensitive keys here must match the case-insensitive lookups in
        // FillMissingPositions; with an ordinal comparer, "1.ab" and "1.AB" would stop matching.
        var byIdentifier = new Dictionary<string, DeviceSettings>(StringComparer.OrdinalIgnoreCase);

        foreach (var (row, key) in rows)
        {
            if (row.IdentifierInternal is null || row.LayoutDeviceId == Guid.Empty)
            {
                continue;
            }

            // TryAdd keeps the first row for a repeated key; Add would throw on the duplicate.
            byIdentifier.TryAdd(key, row);
        }

        return byIdentifier;
    }

    private static List<PlateSlotAssignmentSetting> SlotsFor(
        IEnumerable<string> identifiers,
        DateTime assignedAtUtc
    ) =>
        identifiers
            .Select(id => new PlateSlotAssignmentSetting
            {
                DeviceIdentifier = id,
                LayoutPositionId = null,
                PositionName = "",
                Source = PlateSlotAssignmentSource.Migrated,
                AssignedAtUtc = assignedAtUtc,
            })
            .ToList();

    /// <summary>
    /// Fills every slot and slot-V2 entry for a device that has no position: the position id and
    /// name come from the layout's row for that device. The name is left empty when the layout
    /// row has none. A device that already holds a position in either collection is skipped, and
    /// a position id already in use is not put onto a second device. Returns how many devices
    /// were filled.
    /// </summary>
    private static int FillMissingPositions(
        List<PlateSlotAssignmentSetting> slots,
        List<PlateSlotAssignmentSettingV2> slotsV2,
        Dictionary<string, DeviceSettings> rowsByDeviceIdentifier
    )
    {
        // Seed a de-dup set with the position ids already present on V1 slots and slots V2,
        // so one position id never ends up on two devices.
        var takenPositionIds = new HashSet<Guid>(
            slots.Select(s => s.LayoutPositionId).Concat(slotsV2.Select(s => s.LayoutPositionId)).OfType<Guid>()
        );

        var filled = 0;

        // ToList materialises the distinct identifiers before the loop writes into the slot
        // objects. Duplicates across V1 and V2 collapse, so each device is handled once.
        foreach (
            var deviceIdentifier in slots
                .Select(s => s.DeviceIdentifier)
                .Concat(slotsV2.Select(s => s.DeviceIdentifier))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
        )
        {
            var matchingSlots = slots
                .Where(s =>
                    string.Equals(
                        s.DeviceIdentifier,
                        deviceIdentifier,
                        StringComparison.OrdinalIgnoreCase
                    )
                )
                .ToList();

            var matchingV2Slots = slotsV2
                .Where(s =>
                    string.Equals(
                        s.DeviceIdentifier,
                        deviceIdentifier,
                        StringComparison.OrdinalIgnoreCase
                    )
                )
                .ToList();

            // A device with a position in either collection is left alone, so a manual assignment
            // is never overwritten.
            if (matchingSlots.Any(s => s.LayoutPositionId.HasValue))
            {
                continue;
            }

            if (matchingV2Slots.Any(s => s.LayoutPositionId.HasValue))
            {
                continue;
            }

            if (!rowsByDeviceIdentifier.TryGetValue(deviceIdentifier, out var row))
            {
                continue;
            }

            // Add returns false when the position id is already held, so the second device wanting
            // it stays unfilled. Example: if A and B both map to row P, only the first one visited
            // gets P.
            if (!takenPositionIds.Add(row.LayoutDeviceId))
            {
                continue;
            }

            foreach (var slot in matchingSlots)
            {
                slot.LayoutPositionId = row.LayoutDeviceId;
                slot.PositionName = row.Name ?? "";
            }

            foreach (var slot in matchingV2Slots)
            {
                slot.LayoutPositionId = row.LayoutDeviceId;
                slot.PositionName = row.Name ?? "";
            }

            filled++;
        }

        // Stamp Resolved once the whole V2 collection has positions; a collection with a
        // device still lacking a position is left alone.
        if (
            filled > 0
            && slotsV2.Count > 0
            && slotsV2.All(s => s.LayoutPositionId.HasValue)
        )
        {
            foreach (var slot in slotsV2)
            {
                // Only when this pass filled something; a V2 collection that was already complete
                // is not re-stamped.
                slot.ResolutionKind = "Resolved";
            }
        }

        return filled;
    }
}
