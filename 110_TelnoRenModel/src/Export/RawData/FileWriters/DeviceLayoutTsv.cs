using CsvHelper;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Export.RawData.FileWriters;

/// <summary>
///     Export the sensor plate / device layout of a take to a TSV file: one
///     row per force plate and pressure pad, with its assigned device ID,
///     layout device ID, position, orientation, and physical size (including
///     the pressure-pad sensitive area and cell spacing when available).
/// </summary>
public static class DeviceLayoutTsv
{
    /// <summary>
    ///     Write the device layout of <paramref name="take" /> as TSV to the
    ///     given writer.
    /// </summary>
    public static async Task Write(
        TextWriter writer,
        ITakeWithData take,
        CancellationToken ct = default
    )
    {
        // Both arguments are checked before the TSV writer is created, so a null take fails
        // without touching the writer.
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(take);

        await using var csv = TsvWriter.Create(writer);

        // Failures are logged here and then rethrown, so the caller still sees the error. Missing
        // or unusable sensor plate data does not throw: it yields an empty row list.
        try
        {
            var deviceLayoutData = CollectDeviceLayoutData(take);
            await csv.WriteRecordsAsync(deviceLayoutData, ct);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to export device layout to TSV");
            throw;
        }
    }

    /// <summary>
    ///     Write the device layout of <paramref name="take" /> as TSV file in
    ///     the given directory.
    /// </summary>
    public static async Task Write(
        FileSystemInfo directory,
        ITakeWithData take,
        string fileNamePrefix = "",
        CancellationToken ct = default
    )
    {
        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(take);

        // The file is created before any layout data is collected, so an existing file with this
        // name is overwritten even when the export then fails or finds no rows.
        var filePath = FileHelper.GetFilePath(directory, fileNamePrefix, "device_layout.tsv");

        await using var file = File.CreateText(filePath);
        await Write(file, take, ct);
    }

    private static List<DeviceLayoutTsvData> CollectDeviceLayoutData(ITakeWithData take)
    {
        var rows = new List<DeviceLayoutTsvData>();

        var takeEntity = take.Entity;
        // A take without sensor plate data exports no device rows.
        if (takeEntity.Data.SensorPlate == null)
        {
            Log.Model.Warn("No sensor plate data found for take");
            return rows;
        }

        // Get the sensor plate version and device layout from the take's sensor plate data.
        var sensorPlateVersionInt = takeEntity.Data.SensorPlate.Version;
        var sensorPlateVersion = SensorPlateVersions.TryGetFromVersionNumber(sensorPlateVersionInt);
        if (sensorPlateVersion is null)
        {
            // Version 0 is taken to mean the take has no sensor plate, so it is logged at debug
            // level. Any other unrecognised version is logged as a warning.
            if (sensorPlateVersionInt == 0)
            {
                Log.Model.Debug("Take has no sensor plate, skipping device layout export");
            }
            else
            {
                Log.Model.Warn($"Unknown sensor plate version {sensorPlateVersionInt}, skipping device layout export");
            }

            return rows;
        }

        // The layout ID is used only in the error message. The layout itself is built from the
        // sensor plate version alone.
        var deviceLayoutId = takeEntity.Data.SensorPlate.DeviceLayoutId;
        DeviceLayoutSetting deviceLayout;
        try
        {
            // The sport is fixed to golf, so every take is exported against the golf device layout
            // of its version.
            deviceLayout = DeviceLayoutSettingFactory.Create(sensorPlateVersion, SportEnum.Golf);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Error creating device layout for ID: {deviceLayoutId}");
            return rows;
        }

        return CollectDeviceRows(takeEntity.Data, sensorPlateVersion, deviceLayout);
    }

    /// <summary>
    ///     Build one row per force plate and pressure pad of the given take
    ///     data from the device layout of its sensor plate version. The
    ///     position is resolved through the device's layout device ID, so an
    ///     assigned device that has no position in the layout is still
    ///     exported, just without one.
    /// </summary>
    /// <param name="data">Hardware data of the take.</param>
    /// <param name="sensorPlateVersion">
    ///     Sensor plate version of the take the data belongs to.
    /// </param>
    /// <param name="deviceLayout">Device layout of the sensor plate version.</param>
    internal static List<DeviceLayoutTsvData> CollectDeviceRows(
        HardwareData data,
        ISensorPlateVersion sensorPlateVersion,
        DeviceLayoutSetting deviceLayout
    )
    {
        var rows = new List<DeviceLayoutTsvData>();

        foreach (var forcePlate in data.ForcePlates)
        {
            // A missing position is not fatal. The row is still written, with empty position and
            // orientation columns.
            var forcePlatePosition =
                ResolveLayoutPosition(deviceLayout.ForcePlates, forcePlate.LayoutDeviceId);
            if (forcePlatePosition is null)
            {
                Log.Model.Warn(
                    $"No layout position for force plate {forcePlate.ForcePlateId} "
                    + $"(layout device ID '{forcePlate.LayoutDeviceId}'), writing it without position"
                );
            }

            // Each device is wrapped separately, so an exception drops only that device's row and
            // the rest of the layout is still exported.
            try
            {
                // Dimensions are looked up by the layout position's ID, not by the device's own
                // layout ID string.
                var forcePlateDimensionsOk =
                    ForcePlateVersionHelper.TryGetForcePlateDimensions(
                        sensorPlateVersion,
                        forcePlatePosition?.LayoutDeviceId ?? Guid.Empty,
                        out var widthMeters,
                        out var lengthMeters
                    );

                // When dimensions are unavailable, width and length are left null but the row is
                // still added.
                if (!forcePlateDimensionsOk)
                {
                    Log.Model.Warn(
                        $"Could not get dimensions for force plate {forcePlate.ForcePlateId}"
                    );
                }

                rows.Add(
                    new()
                    {
                        DeviceType = "ForcePlate",
                        DeviceIdentifier = forcePlate.ForcePlateId ?? string.Empty,
                        PositionX = forcePlatePosition?.Anchor.X.Meters,
                        PositionY = forcePlatePosition?.Anchor.Y.Meters,
                        OrientationDegrees = forcePlatePosition?.Orientation.Value.Degrees,
                        WidthMeters = forcePlateDimensionsOk ? widthMeters : null,
                        LengthMeters = forcePlateDimensionsOk ? lengthMeters : null,
                    }
                );
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Error processing force plate spatial information");
            }
        }

        foreach (var pressurePad in data.PressurePads)
        {
            var pressurePadPosition =
                ResolveLayoutPosition(deviceLayout.PressurePads, pressurePad.LayoutDeviceId);
            if (pressurePadPosition is null)
            {
                Log.Model.Warn(
                    $"No layout position for pressure pad {pressurePad.PressurePadId} "
                    + $"(layout device ID '{pressurePad.LayoutDeviceId}'), writing it without position"
                );
            }

            try
            {
                // Pressure pad size depends only on the sensor plate version, so every pad of a
                // take gets the same width and length.
                var pressurePadDimensionsOk =
                    PressurePadVersionHelper.TryGetPressurePadDimensions(
                        sensorPlateVersion,
                        out var widthMeters,
                        out var lengthMeters
                    );

                if (!pressurePadDimensionsOk)
                {
                    Log.Model.Warn(
                        $"Could not get dimensions for pressure pad {pressurePad.PressurePadId}"
                    );
                }

                var sensitiveAreaOk =
                    PressurePadVersionHelper.TryGetPressurePadSensitiveArea(
                        sensorPlateVersion,
                        out var sensitiveAreaMargins,
                        out var sensitiveAreaWidthMeters,
                        out var sensitiveAreaLengthMeters
                    );

                var row = new DeviceLayoutTsvData
                {
                    DeviceType = "PressurePad",
                    DeviceIdentifier = pressurePad.PressurePadId ?? string.Empty,
                    PositionX = pressurePadPosition?.Anchor.X.Meters,
                    PositionY = pressurePadPosition?.Anchor.Y.Meters,
                    OrientationDegrees = pressurePadPosition?.Orientation.Value.Degrees,
                    WidthMeters = pressurePadDimensionsOk ? widthMeters : null,
                    LengthMeters = pressurePadDimensionsOk ? lengthMeters : null,
                };

                // The sensitive-area columns stay null unless the version provides them. A `with`
                // copy is used so the base row is shared by both cases.
                if (sensitiveAreaOk)
                {
                    row = row with
                    {
                        SensitiveAreaLeftMarginMeters = sensitiveAreaMargins.Left.Meters,
                        SensitiveAreaTopMarginMeters = sensitiveAreaMargins.Top.Meters,
                        SensitiveAreaRightMarginMeters = sensitiveAreaMargins.Right.Meters,
                        SensitiveAreaBottomMarginMeters = sensitiveAreaMargins.Bottom.Meters,
                        SensitiveAreaWidthMeters = sensitiveAreaWidthMeters,
                        SensitiveAreaLengthMeters = sensitiveAreaLengthMeters,
                    };
                }

                // Cell spacing comes from the layout, not from the individual pad, so all pads get
                // the same values.
                if (deviceLayout.PressurePadLayout is not null)
                {
                    row.CellSpacingMetersX = deviceLayout.PressurePadLayout.CellSpacing.X.Meters;
                    row.CellSpacingMetersY = deviceLayout.PressurePadLayout.CellSpacing.Y.Meters;
                }

                rows.Add(row);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Error processing pressure pad spatial information");
            }
        }

        return rows;
    }

    /// <summary>
    ///     Find a device position in the layout by its layout device ID. A
    ///     device without a valid layout device ID gets the only position of
    ///     the layout when it has exactly one. Returns null for a device in
    ///     no position.
    /// </summary>
    private static T? ResolveLayoutPosition<T>(List<T> positions, string layoutDeviceId)
        where T : DeviceSettings
    {
        // A parsable ID must match exactly. A valid GUID that is not in the layout gives null,
        // with no fallback.
        if (Guid.TryParse(layoutDeviceId, out var guid))
        {
            return positions.Find(p => p.LayoutDeviceId == guid);
        }

        // Fallback for an unparsable ID such as an empty string: a layout with a single position
        // gets that position, while a layout with two or more positions gives null.
        return positions.Count == 1 ? positions[0] : null;
    }
}
