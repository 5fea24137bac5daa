/*
 * Turns one take and its related records into a flat list of key/value rows and writes them as a
 * tab-separated metadata file. The directory overload builds the file path and opens a text file,
 * then passes it to the TextWriter overload. That overload gathers every row in
 * CollectMetadataAsync and then writes them all in one pass, so the row order in the file is the
 * order in which rows are added. The rows come from the take entity, from the take's loaded data
 * files for the pressure filter settings, and, when a unit of work is supplied, from calibration
 * histories read from persistence. Most sections add a row only when its source value exists, so a
 * reader should treat an absent key as unknown rather than empty.
 */
using Humanizer;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.DataVisuals;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Interfaces.Wrappers;
using System.Globalization;
using System.Reflection;

namespace TelnoRen.Model.Export.RawData.FileWriters;

/// <summary>
/// Writes human-readable .metadata.tsv files with all take metadata.
/// Uses CsvHelper for RFC4180-compliant TSV writing.
/// </summary>
public static class MetadataTsv
{
    /// <summary>
    /// Writes take metadata to a TextWriter in TSV format.
    /// </summary>
    /// <param name="writer">TextWriter to write to</param>
    /// <param name="take">Take with resolved data</param>
    /// <param name="unitOfWork">Optional unit of work for querying related data</param>
    /// <param name="ct">Cancellation token</param>
    public static async Task Write(TextWriter writer, ITakeWithData take, IUnitOfWork unitOfWork = null, CancellationToken ct = default)
    {
        await using var csv = TsvWriter.Create(writer);

        // Every row is gathered before any is written, so an exception during collection means no
        // rows are written by this call. The cancellation token reaches only the write step;
        // collection, including the database query, runs to completion.
        try
        {
            // Collect all metadata
            var metadataList = await CollectMetadataAsync(take, unitOfWork);

            // Write using CsvHelper
            await csv.WriteRecordsAsync(metadataList, ct);
        }
        catch (Exception ex)
        {
            // The failure is logged and rethrown with a bare throw, so callers still see the
            // original exception and its stack trace.
            Log.Model.Error(ex, "Failed to export metadata to TSV");
            throw;
        }
    }

    /// <summary>
    /// Writes take metadata to a .metadata.tsv file in the given directory.
    /// </summary>
    /// <param name="directory">Directory to write the file to</param>
    /// <param name="take">Take with resolved data</param>
    /// <param name="unitOfWork">Optional unit of work for querying related data</param>
    /// <param name="fileNamePrefix">Optional prefix for the file name</param>
    /// <param name="ct">Cancellation token</param>
    public static async Task Write(FileSystemInfo directory, ITakeWithData take, IUnitOfWork unitOfWork = null, string fileNamePrefix = "", CancellationToken ct = default)
    {
        // The path is built from the target directory, the optional prefix and the fixed
        // metadata.tsv suffix.
        string filePath = FileHelper.GetFilePath(directory, fileNamePrefix, "metadata.tsv");
        // File.CreateText creates the file or overwrites an existing one and writes UTF-8. The
        // stream stays open until the inner Write has finished and is then disposed.
        await using var file = File.CreateText(filePath);
        await Write(file, take, unitOfWork, ct);
    }

    /// <summary>
    /// Collects all metadata from a take and returns as an IEnumerable for CsvHelper.
    /// </summary>
    private static async Task<List<MetadataTsvData>> CollectMetadataAsync(
        ITakeWithData take, IUnitOfWork unitOfWork)
    {
        // Every row below is read from this entity, with two exceptions: the pressure filter
        // settings come from the take's loaded data files, and the calibration histories are
        // queried when a unit of work is given.
        var entity = take.Entity;
        // List order is file order. Version rows come first, then owner and student, session,
        // devices, videos, calibration history, club, trigger timing and centre of mass.
        // Bookmarks, comment, rating and favourite come last.
        var metadataList = new List<MetadataTsvData>();

        // Export version (use V1 as the default set; see TsvExportVersionEnum)
        metadataList.Add(new MetadataTsvData("DataExportVersion", TsvExportVersionEnum.V1.ToString()));

        // Application version
        var applicationVersion = GetApplicationVersion();
        // This is the version of the running application, as opposed to the versions stored on the
        // take just below.
        metadataList.Add(new MetadataTsvData("ApplicationVersion", applicationVersion));
        // The recorded version row is always written, even when its value is empty; the export
        // version row after it appears only when set.
        metadataList.Add(new MetadataTsvData("RecordApplicationVersion", entity.ApplicationVersion.Record));
        if (!string.IsNullOrEmpty(entity.ApplicationVersion.Export))
        {
            metadataList.Add(new MetadataTsvData("ExportApplicationVersion", entity.ApplicationVersion.Export));
        }

        // Take ID and Date
        metadataList.Add(new MetadataTsvData("Date", entity.Date.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
        // Sport is written from SportID, so the value is the identifier's text form.
        metadataList.Add(new MetadataTsvData("Sport", entity.SportID.ToString()));
        metadataList.Add(new MetadataTsvData("Activity", entity.Activity.ToString()));
        metadataList.Add(new MetadataTsvData("TakeId", entity.Id.ToString()));
        // Optional: no row is written when the take has no movement variation.
        if (entity.MovementVariation != null)
        {
            metadataList.Add(new MetadataTsvData("MovementVariation", entity.MovementVariation.ToString()));
        }

        // Owner and Student information
        if (entity.Owner?.Name != null)
        {
            metadataList.Add(new MetadataTsvData("OwnerName", entity.Owner.Name));
        }
        // Name and email are checked separately, so an owner with only one of them yields one row,
        // and a null Owner yields none.
        if (entity.Owner?.Email != null)
        {
            metadataList.Add(new MetadataTsvData("OwnerEmail", entity.Owner.Email));
        }
        // Every student row, including IsLeftHanded, is written only when the take's session has a
        // student; a take without one has none of these keys.
        if (entity.Session?.Student != null)
        {
            var student = entity.Session.Student;
            // StudentName is always written inside this block; the placeholder is used when the
            // truncation helper returns null.
            metadataList.Add(new MetadataTsvData("StudentName", FileStorageService.TruncateFullStudentName(student.FullName) ?? "(no student)"));
            if (!string.IsNullOrEmpty(student.FirstName))
            {
                metadataList.Add(new MetadataTsvData("FirstName", student.FirstName));
            }
            if (!string.IsNullOrEmpty(student.LastName))
            {
                metadataList.Add(new MetadataTsvData("LastName", student.LastName));
            }
            if (!string.IsNullOrEmpty(student.BirthYear))
            {
                metadataList.Add(new MetadataTsvData("BirthYear", student.BirthYear));
            }
            if (student.Gender != null)
            {
                metadataList.Add(new MetadataTsvData("Gender", student.Gender.ToString()));
            }
            if (!string.IsNullOrEmpty(student.Email))
            {
                metadataList.Add(new MetadataTsvData("Email", student.Email));
            }
            if (!string.IsNullOrEmpty(student.Handicap))
            {
                metadataList.Add(new MetadataTsvData("Handicap", student.Handicap));
            }
            // The take's own weight wins and is marked measured. Otherwise the student's profile
            // weight is used, only when it is above zero, and marked not measured. With "0.##",
            // 72.456 kg becomes "72.46" and 70 kg becomes "70".
            if (entity.UserWeight != null)
            {
                metadataList.Add(new MetadataTsvData("StudentWeightKg", entity.UserWeight.Value.Kilograms.ToString("0.##", CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("IsStudentWeightMeasured", true.ToString(CultureInfo.InvariantCulture)));
            }
            else if (student.UserWeight != null && student.UserWeight.Value.Kilograms > 0)
            {
                metadataList.Add(new MetadataTsvData("StudentWeightKg", student.UserWeight.Value.Kilograms.ToString("0.##", CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("IsStudentWeightMeasured", false.ToString(CultureInfo.InvariantCulture)));
            }
            // A foot length of zero or below is treated as not set and skipped.
            if (student.FootLength.Millimeters > 0)
            {
                metadataList.Add(new MetadataTsvData("StudentFootLengthMm", student.FootLength.Millimeters.ToString(CultureInfo.InvariantCulture)));
            }
            // Each centre-of-mass axis is checked on its own, so a student may export X without Y
            // or Z. These values use the default numeric format, unlike the take-level ones near
            // the end.
            if (student.CenterOfMass?.X != null)
            {
                metadataList.Add(new MetadataTsvData("StudentCOMXMm", student.CenterOfMass.X.Value.Millimeters.ToString(CultureInfo.InvariantCulture)));
            }
            if (student.CenterOfMass?.Y != null)
            {
                metadataList.Add(new MetadataTsvData("StudentCOMYMm", student.CenterOfMass.Y.Value.Millimeters.ToString(CultureInfo.InvariantCulture)));
            }
            if (student.CenterOfMass?.Z != null)
            {
                metadataList.Add(new MetadataTsvData("StudentCOMZMm", student.CenterOfMass.Z.Value.Millimeters.ToString(CultureInfo.InvariantCulture)));
            }
            // The value is read from the take, not the student, but it is written only inside this
            // student block.
            metadataList.Add(new MetadataTsvData("IsLeftHanded", entity.IsLeftHanded.ToString(CultureInfo.InvariantCulture)));
        }

        // Session information
        if (entity.Session != null)
        {
            // Unlike Date, this uses a seconds-precision pattern. Fractional seconds are dropped,
            // and the trailing Z is literal text added after conversion to UTC.
            metadataList.Add(new MetadataTsvData("SessionDate", entity.Session.Date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)));
            if (!string.IsNullOrEmpty(entity.Session.TestSetName))
            {
                metadataList.Add(new MetadataTsvData("TestSetName", entity.Session.TestSetName));
            }
        }

        // Group session information
        if (entity.GroupSession != null)
        {
            // Only the group session identifier is exported.
            metadataList.Add(new MetadataTsvData("GroupSessionID", entity.GroupSession.Id.ToString()));
        }

        // Sensor plate information
        ISensorPlateVersion sensorPlateVersion = null;
        if (entity.Data?.SensorPlate != null)
        {
            // The raw version number is written whenever sensor plate data exists, even if the
            // lookup below does not recognise it.
            metadataList.Add(new MetadataTsvData("SensorPlateVersion", entity.Data.SensorPlate.Version.ToString(CultureInfo.InvariantCulture)));
            // The looked-up version is kept outside this block because the pressure pad and force
            // plate sections read their device details from it. When the number is unknown, or
            // there is no sensor plate, those detail rows are skipped.
            sensorPlateVersion = SensorPlateVersions.TryGetFromVersionNumber(entity.Data.SensorPlate.Version);
            if (sensorPlateVersion != null)
            {
                metadataList.Add(new MetadataTsvData("SensorPlateVersionName", sensorPlateVersion.Name.ToString(CultureInfo.InvariantCulture)));
            }
            if (entity.Data.SensorPlate.DeviceLayoutId != null)
            {
                metadataList.Add(new MetadataTsvData("SensorPlateDeviceLayoutId", entity.Data.SensorPlate.DeviceLayoutId.Value.ToString()));
            }
            if (entity.Data.SensorPlate.Gap != null)
            {
                metadataList.Add(new MetadataTsvData("SensorPlateGap", entity.Data.SensorPlate.Gap.Value.ToString(CultureInfo.InvariantCulture)));
            }
        }

        // Pressure pad information
        if (entity.Data?.PressurePads != null)
        {
            // The count is written for any non-null list, so a take with an empty list exports
            // PressurePadCount 0 and no per-pad rows.
            metadataList.Add(new MetadataTsvData("PressurePadCount", entity.Data.PressurePads.Count.ToString(CultureInfo.InvariantCulture)));
            if (sensorPlateVersion?.PressurePad != null)
            {
                metadataList.Add(new MetadataTsvData("PressurePadVersion", sensorPlateVersion.PressurePad.Version.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("PressurePadDeviceType", sensorPlateVersion.PressurePad.MeasurementDeviceName.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("PressurePadDeviceManufacturer", sensorPlateVersion.PressurePad.PressurePadManufacturer.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("PressurePadDeviceName", sensorPlateVersion.PressurePad.PressurePadNameManufacturer.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("PressurePadDeviceRevision", sensorPlateVersion.PressurePad.MeasurementDeviceRevision.ToString(CultureInfo.InvariantCulture)));

                // Pressure filter config
                var pressureFilterConfig = take.DataFromFiles?.PressureDataList.FirstOrDefault()?.Data?.FilterConfig;
                // Filter settings come only from the first pressure data entry of the loaded
                // files. They appear only when the recognised sensor plate version defines
                // pressure pad details.
                if (pressureFilterConfig != null)
                {
                    metadataList.Add(new MetadataTsvData("PressureNoiseFilterType", pressureFilterConfig.NoiseFilter.FilterType.ToString()));
                    if (pressureFilterConfig.NoiseFilter.FilterParameters != null)
                    {
                        // Parameters are joined with commas, not tabs, so the whole list stays in
                        // one value cell; two parameters a and b become "a,b".
                        metadataList.Add(new MetadataTsvData("PressureNoiseFilterParameters", string.Join(',', pressureFilterConfig.NoiseFilter.FilterParameters)));
                    }
                    metadataList.Add(new MetadataTsvData("PressureThresholdFilterType", pressureFilterConfig.ThresholdFilter.FilterType.ToString()));
                }
            }
            // Keys are numbered by enumeration order starting at zero, so two pads give
            // PressurePad0ID and PressurePad1ID. The layout row is skipped for a pad without a
            // layout ID, so readers must not expect it at every index.
            int padIndex = 0;
            foreach (var padData in entity.Data.PressurePads)
            {
                metadataList.Add(new MetadataTsvData($"PressurePad{padIndex}ID", padData.PressurePadId));
                if (!string.IsNullOrEmpty(padData.LayoutDeviceId))
                {
                    metadataList.Add(new MetadataTsvData($"PressurePad{padIndex}LayoutDeviceID", padData.LayoutDeviceId));
                }
                padIndex++;
            }
        }

        // Force plate information
        if (entity.Data?.ForcePlates != null)
        {
            // This follows the pressure pad pattern. The count is written for any non-null list,
            // device details only when the recognised version defines a force plate, and then one
            // ID row per plate with an optional layout row.
            metadataList.Add(new MetadataTsvData("ForcePlateCount", entity.Data.ForcePlates.Count.ToString(CultureInfo.InvariantCulture)));
            if (sensorPlateVersion?.ForcePlate != null)
            {
                metadataList.Add(new MetadataTsvData("ForcePlateVersion", sensorPlateVersion.ForcePlate.Version.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("ForcePlateDeviceType", sensorPlateVersion.ForcePlate.MeasurementDeviceName.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("ForcePlateDeviceManufacturer", sensorPlateVersion.ForcePlate.ForcePlateManufacturer.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("ForcePlateDeviceName", sensorPlateVersion.ForcePlate.ForcePlateName.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData("ForcePlateDeviceRevision", sensorPlateVersion.ForcePlate.MeasurementDeviceRevision.ToString(CultureInfo.InvariantCulture)));
                // Among the device sections, only the force plate exports a data version.
                metadataList.Add(new MetadataTsvData("ForcePlateDataVersion", sensorPlateVersion.ForcePlate.DataVersion.ToString()));
            }
            int forcePlateIndex = 0;
            foreach (var forceData in entity.Data.ForcePlates)
            {
                metadataList.Add(new MetadataTsvData($"ForcePlate{forcePlateIndex}ID", forceData.ForcePlateId));
                if (!string.IsNullOrEmpty(forceData.LayoutDeviceId))
                {
                    metadataList.Add(new MetadataTsvData($"ForcePlate{forcePlateIndex}LayoutDeviceID", forceData.LayoutDeviceId));
                }
                forcePlateIndex++;
            }
        }

        // Video information
        if (entity.Data?.Videos != null)
        {
            // Each clip adds a block of keys prefixed with its zero-based position; for example,
            // Video1Angle belongs to the second clip.
            metadataList.Add(new MetadataTsvData("VideoCount", entity.Data.Videos.Count.ToString(CultureInfo.InvariantCulture)));
            int videoIndex = 0;
            foreach (var videoClip in entity.Data.Videos)
            {
                metadataList.Add(new MetadataTsvData($"Video{videoIndex}Angle", videoClip.Angle.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData($"Video{videoIndex}Flip", videoClip.Flip.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData($"Video{videoIndex}Mirror", videoClip.Mirror.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData($"Video{videoIndex}Rotation", videoClip.Rotation.ToString(CultureInfo.InvariantCulture)));
                metadataList.Add(new MetadataTsvData($"Video{videoIndex}SourceType", videoClip.SourceType.ToString()));

                // A frame rate, size or duration of zero is treated as unknown, and that row is
                // omitted.
                if (videoClip.FrameRate > 0)
                {
                    metadataList.Add(new MetadataTsvData($"Video{videoIndex}FrameRate", videoClip.FrameRate.ToString(CultureInfo.InvariantCulture)));
                }
                if (videoClip != null && videoClip.SizeWidth > 0 && videoClip.SizeHeight > 0)
                {
                    // The resolution is written as width x height, so 1920 and 1080 give
                    // "1920x1080"; both dimensions must be positive.
                    metadataList.Add(new MetadataTsvData($"Video{videoIndex}Resolution", $"{videoClip.SizeWidth}x{videoClip.SizeHeight}"));
                }
                if (videoClip.Duration != TimeSpan.Zero)
                {
                    // A duration of 1.5 seconds becomes "1500"; fractional milliseconds keep up to
                    // two decimals.
                    metadataList.Add(new MetadataTsvData($"Video{videoIndex}DurationMs", videoClip.Duration.TotalMilliseconds.ToString("0.##", CultureInfo.InvariantCulture)));
                }

                // Video calibration
                if (videoClip.ForceVectorCalibration != null)
                {
                    var calibration = videoClip.ForceVectorCalibration;
                    metadataList.Add(new MetadataTsvData($"Video{videoIndex}CalibrationOriginX", calibration.OriginX.ToString(CultureInfo.InvariantCulture)));
                    metadataList.Add(new MetadataTsvData($"Video{videoIndex}CalibrationOriginY", calibration.OriginY.ToString(CultureInfo.InvariantCulture)));
                    // The calibration timestamp uses the same round-trip UTC format as the take
                    // Date.
                    metadataList.Add(new MetadataTsvData($"Video{videoIndex}CalibrationLastUpdate", calibration.LastUpdate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
                    // Point rows are nested under the video index, so Video0CalibrationPoint2X is
                    // the third point of the first clip. With no points, the point count row is
                    // omitted too.
                    if (calibration.Points != null && calibration.Points.Count > 0)
                    {
                        metadataList.Add(new MetadataTsvData($"Video{videoIndex}CalibrationPointCount", calibration.Points.Count.ToString(CultureInfo.InvariantCulture)));
                        int pointIndex = 0;
                        foreach (var point in calibration.Points)
                        {
                            metadataList.Add(new MetadataTsvData($"Video{videoIndex}CalibrationPoint{pointIndex}X", point.PointX.ToString(CultureInfo.InvariantCulture)));
                            metadataList.Add(new MetadataTsvData($"Video{videoIndex}CalibrationPoint{pointIndex}Y", point.PointY.ToString(CultureInfo.InvariantCulture)));
                            pointIndex++;
                        }
                    }
                }

                // Lens intrinsics correction
                if (videoClip.LensIntrinsicsCorrection != null)
                {
                    var lensCorrection = videoClip.LensIntrinsicsCorrection;
                    if (lensCorrection.CameraMatrix != null && lensCorrection.CameraMatrix.Count > 0)
                    {
                        // Entries are sorted by ListIndex so the row order does not depend on
                        // storage order. The key number is the position after sorting, not
                        // ListIndex itself: ListIndex values 0, 2 and 5 become CameraMatrix0,
                        // CameraMatrix1 and CameraMatrix2.
                        var matrix = lensCorrection.CameraMatrix
                            .OrderBy(v => v.ListIndex)
                            .Select(v => v.Value)
                            .ToArray();
                        metadataList.Add(new MetadataTsvData($"Video{videoIndex}CameraMatrixCount", matrix.Length.ToString(CultureInfo.InvariantCulture)));
                        for (int i = 0; i < matrix.Length; i++)
                        {
                            metadataList.Add(new MetadataTsvData($"Video{videoIndex}CameraMatrix{i}", matrix[i].ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                    if (lensCorrection.DistortionCoefficients != null && lensCorrection.DistortionCoefficients.Count > 0)
                    {
                        // Coefficients get the same ordering and renumbering as the camera matrix.
                        var coefficients = lensCorrection.DistortionCoefficients
                            .OrderBy(v => v.ListIndex)
                            .Select(v => v.Value)
                            .ToArray();
                        metadataList.Add(new MetadataTsvData($"Video{videoIndex}DistortionCoefficientsCount", coefficients.Length.ToString(CultureInfo.InvariantCulture)));
                        for (int i = 0; i < coefficients.Length; i++)
                        {
                            metadataList.Add(new MetadataTsvData($"Video{videoIndex}DistortionCoefficient{i}", coefficients[i].ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                }

                // The index is incremented once per clip, so video indices stay contiguous even
                // when a clip adds only its fixed rows.
                videoIndex++;
            }
        }

        // Calibration histories
        if (unitOfWork != null)
        {
            // With a unit of work, histories are queried in a read-only scope. ToList runs inside
            // the delegate, so the results are materialised before the delegate returns.
            var calibrationHistories = await unitOfWork.DoReadOnlyAsync(ctx => ctx.GetDataVisualsCalibrationHistoriesForTake(entity.Id).ToList());
            // When there are no histories, no rows are written at all, not even a zero count.
            if (calibrationHistories != null && calibrationHistories.Count > 0)
            {
                metadataList.Add(new MetadataTsvData("CalibrationHistoryCount", calibrationHistories.Count.ToString(CultureInfo.InvariantCulture)));
                int historyIndex = 0;
                foreach (var history in calibrationHistories)
                {
                    // Only each history's creation time is exported, in the round-trip UTC format.
                    metadataList.Add(new MetadataTsvData($"CalibrationHistory{historyIndex}CreatedAt", history.CreatedAt.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
                    historyIndex++;
                }
            }
        }
        else if (entity.DataVisualsCalibrationHistories != null && entity.DataVisualsCalibrationHistories.Count > 0)
        {
            // Without a unit of work, the navigation property is enumerated instead. Failures here
            // are logged and the section is dropped while the rest of the export continues; any
            // rows added before the exception stay in the list.
            try
            {
                var calibrationHistories = entity.DataVisualsCalibrationHistories;
                metadataList.Add(new MetadataTsvData("CalibrationHistoryCount", calibrationHistories.Count.ToString(CultureInfo.InvariantCulture)));
                int historyIndex = 0;
                foreach (var history in calibrationHistories)
                {
                    metadataList.Add(new MetadataTsvData($"CalibrationHistory{historyIndex}CreatedAt", history.CreatedAt.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
                    historyIndex++;
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Could not access DataVisualsCalibrationHistories due to lazy loading issue. Consider providing a repository instance for proper loading.");
            }
        }

        // Club information
        if (entity.Club != null)
        {
            // A missing club name becomes an empty value rather than an omitted row, so ClubName
            // is present whenever a club is.
            metadataList.Add(new MetadataTsvData("ClubName", entity.Club.Name ?? ""));
            metadataList.Add(new MetadataTsvData("ClubType", entity.Club.Type.ToString()));
        }

        // Trigger duration
        if (entity.TriggerDuration?.Before != null)
        {
            // Zero durations are treated as unset and skipped; 250 ms becomes "250".
            if (entity.TriggerDuration.Before.Value != TimeSpan.Zero)
            {
                metadataList.Add(new MetadataTsvData("BeforeTriggerDurationMs", entity.TriggerDuration.Before.Value.TotalMilliseconds.ToString("0.##", CultureInfo.InvariantCulture)));
            }
        }
        if (entity.TriggerDuration?.After != null)
        {
            if (entity.TriggerDuration.After.Value != TimeSpan.Zero)
            {
                metadataList.Add(new MetadataTsvData("AfterTriggerDurationMs", entity.TriggerDuration.After.Value.TotalMilliseconds.ToString("0.##", CultureInfo.InvariantCulture)));
            }
        }

        // Center of mass
        if (entity.CenterOfMass?.X != null)
        {
            // The take-level centre of mass is written with up to two decimals, and each axis is
            // optional on its own.
            metadataList.Add(new MetadataTsvData("TakeCOMXMm", entity.CenterOfMass.X.Value.Millimeters.ToString("0.##", CultureInfo.InvariantCulture)));
        }
        if (entity.CenterOfMass?.Y != null)
        {
            metadataList.Add(new MetadataTsvData("TakeCOMYMm", entity.CenterOfMass.Y.Value.Millimeters.ToString("0.##", CultureInfo.InvariantCulture)));
        }
        if (entity.CenterOfMass?.Z != null)
        {
            metadataList.Add(new MetadataTsvData("TakeCOMZMm", entity.CenterOfMass.Z.Value.Millimeters.ToString("0.##", CultureInfo.InvariantCulture)));
        }

        // Bookmarks and Comments
        if (entity.Bookmarks != null && entity.Bookmarks.Count > 0)
        {
            // Only the bookmark count is exported, not the bookmark contents.
            metadataList.Add(new MetadataTsvData("BookmarkCount", entity.Bookmarks.Count.ToString(CultureInfo.InvariantCulture)));
        }
        if (!string.IsNullOrEmpty(entity.Comment))
        {
            metadataList.Add(new MetadataTsvData("Comment", entity.Comment));
        }

        // Rating and Favorite
        metadataList.Add(new MetadataTsvData("Rating", entity.Rating.ToString()));
        // Rating is always written. Favorite appears only when true, so a missing key means not
        // favourite.
        if (entity.Favorite)
        {
            metadataList.Add(new MetadataTsvData("Favorite", true.ToString(CultureInfo.InvariantCulture)));
        }

        return metadataList;
    }

    /// <summary>
    /// Gets the application version from the assembly information.
    /// </summary>
    private static string GetApplicationVersion()
    {
        // Any failure is logged and reported as "Unknown" instead of stopping the export.
        try
        {
            // Get version from entry assembly (the main application assembly)
            var assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly returns null when the process was not started from a managed entry
            // assembly.
            if (assembly != null)
            {
                return assembly.GetName().Version?.ToString() ?? "Unknown";
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to get application version");
        }
        return "Unknown"; // Fallback
    }
}
