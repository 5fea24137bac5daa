/*
 * Creates one station only when none exist. It fills the station from the global sensor plate
 * version, the active layout id, and that layout's plates and pads, then saves the station
 * settings. After that, each calibrated camera view is copied into per-station calibration under
 * the new station id. Any exception is logged and rethrown.
 */
namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using System.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

/// <summary>
/// Migrates single-station settings (HardwareSettings.ForcePlates/PressurePads, 
/// HardwareSettings.SensorPlateVersion, and per-station video ViewCalibration)
/// into the new StationSettings model with a single "Station 1".
/// </summary>
public sealed class SettingsMigrationStepTo6 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        try
        {
            // Skip if StationSettings already has stations (re-run guard)
            if (settingsModel.Station.Stations.Count > 0)
            {
                // Any existing station makes the step a no-op, so a rerun neither duplicates
                // Station 1 nor overwrites stations that already exist.
                Log.Model.Info("Station settings already exist, skipping migration step 6");
                return;
            }

            // A new Guid is drawn on each run. The same id becomes ActiveStationId and keys every
            // calibration copied below.
            var stationId = Guid.NewGuid();
            var stationName = "Station 1";

            // Build StationSetting from global hardware settings
            var station = new StationSetting
            {
                Id = stationId,
                Name = stationName,
                SensorPlateVersion = settingsModel.Hardware.SensorPlateVersion,
                DeviceLayoutId = settingsModel.DeviceLayout.ActiveLayoutId,
                Handedness = null, // Inherit from active layout
            };

            // Migrate force plate identifiers from the active device layout physical positions
            var activeLayout = settingsModel.DeviceLayout.Layouts
                .FirstOrDefault(l => l.DeviceLayoutId == settingsModel.DeviceLayout.ActiveLayoutId);
            // When no layout carries the active id, no plate or pad identifiers are copied.
            if (activeLayout != null)
            {
                // Identifiers are written as the numeric device type, a dot, and the identifier;
                // type 2 with "A1" gives "2.A1". Entries without an identifier are skipped.
                station.ForcePlateIdentifiers = activeLayout.ForcePlates
                    .Where(fp => fp.IdentifierInternal != null)
                    .Select(fp => $"{(int)fp.DeviceType}.{fp.IdentifierInternal}")
                    .ToList();
                station.PressurePadIdentifiers = activeLayout.PressurePads
                    .Where(pp => pp.IdentifierInternal != null)
                    .Select(pp => $"{(int)pp.DeviceType}.{pp.IdentifierInternal}")
                    .ToList();
            }

            // Add station and set as active
            settingsModel.Station.Stations.Add(station);
            settingsModel.Station.ActiveStationId = stationId;
            settingsModel.Station.SwitchMode = StationSwitchMode.Manual;
            // Stations are saved before calibrations are copied, so a failure later on leaves the
            // new station already persisted.
            settingsModel.Station.Save();

            // Migrate per-camera calibration (ViewCalibration) into per-station calibration
            int migratedCalibrations = 0;
            foreach (var video in settingsModel.Video.AllVideoSources())
            {
                // Views whose calibration is missing or not calibrated are skipped.
                if (video.ViewCalibration is { IsCalibrated: true } vc)
                {
                    settingsModel.StationCalibration.SetCalibration(video.Identifier, stationId, video.ViewCalibration);
                    migratedCalibrations++;
                }
            }

            if (migratedCalibrations > 0)
            {
                // Calibration settings are saved only when at least one view was copied.
                settingsModel.StationCalibration.Save();
            }

            // The log records the plate and pad counts the station ended up with, together with
            // the number of calibrations moved.
            Log.Model.Info($"Migrated single-station settings to {stationName} ({stationId}): " +
                $"SensorPlateVersion={station.SensorPlateVersion}, " +
                $"DeviceLayoutId={station.DeviceLayoutId}, " +
                $"ForcePlates={station.ForcePlateIdentifiers.Count}, " +
                $"PressurePads={station.PressurePadIdentifiers.Count}, " +
                $"Calibrations={migratedCalibrations}");
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to migrate single-station settings to multi-station model");
            // Rethrowing reports the failure to whatever runs the migration steps.
            throw;
        }
    }
}
