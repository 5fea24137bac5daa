/*
 * Exports a take automatically according to the auto-export settings, as up to two independent
 * steps: a .take file written by TakeExporter, and raw TSV data written through the injected
 * exporter. Each step builds its target folder from a base path and a subfolder option, creates
 * it, and records its outcome in the history service, success or failure with a reason.
 * ExportAsync runs the take-file step first and swallows its failures, so the raw-data step still
 * runs; raw-data failures, and cancellation from either step, reach the caller. The returned
 * result reports NoExportFolderConfigured when any enabled step had no folder.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Export.AutoExport;

public sealed class AutoExportService(
    ISettingsModel settingsModel,
    ITsvDataExporter tsvDataExporter,
    IAutoExportHistoryService historyService) : IAutoExportService
{
    private const string NoExportFolderReason = "No export folder configured";
    private const string ExportFailedReason = "The recording could not be exported";

    /// <summary>
    /// Each dependency is null-checked once here, so the methods below use the fields without
    /// further checks.
    /// </summary>
    private readonly ISettingsModel _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
    private readonly ITsvDataExporter _tsvDataExporter = tsvDataExporter ?? throw new ArgumentNullException(nameof(tsvDataExporter));
    private readonly IAutoExportHistoryService _historyService = historyService ?? throw new ArgumentNullException(nameof(historyService));

    /// <summary>
    /// Only the two switches are read; folder paths are not checked, so this can be true while
    /// ExportAsync would return NoExportFolderConfigured.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            var settings = _settingsModel.General.AutoExport;
            return settings.AutoExportTakeFilesEnabled || settings.AutoExportRawDataEnabled;
        }
    }

    public async Task<AutoExportResult> ExportAsync(Take take, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(take);

        var settings = _settingsModel.General.AutoExport;
        // The result starts as Completed and can only change to NoExportFolderConfigured, so a
        // later step that succeeds never clears a missing-folder result from an earlier one.
        var result = AutoExportResult.Completed;

        if (settings.AutoExportTakeFilesEnabled)
        {
            try
            {
                if (await ExportTakeFileAsync(take, settings, cancellationToken).ConfigureAwait(false) == AutoExportResult.NoExportFolderConfigured)
                {
                    result = AutoExportResult.NoExportFolderConfigured;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Already logged and recorded; the raw-data export is still attempted.
            }
        }

        if (settings.AutoExportRawDataEnabled)
        {
            // No catch here, unlike the take-file step: a raw-data failure is logged and recorded
            // inside ExportRawDataAsync and then thrown on to the caller.
            if (await ExportRawDataAsync(take, settings, cancellationToken).ConfigureAwait(false) == AutoExportResult.NoExportFolderConfigured)
            {
                result = AutoExportResult.NoExportFolderConfigured;
            }
        }

        return result;
    }

    private async Task<AutoExportResult> ExportTakeFileAsync(Take take, AutoExportSettings settings, CancellationToken cancellationToken)
    {
        // Starts empty so the catch block still has a name to record if creating the folder fails
        // before a file name is chosen; in that case the history entry has an empty name.
        var fileName = string.Empty;
        try
        {
            if (string.IsNullOrWhiteSpace(settings.TakeExportFolderPath))
            {
                Log.Model.Warn("Auto-export of take files is enabled but no export folder is configured");
                _historyService.RecordOperation(AutoExportOperationType.ExportTake, FileStorageService.GetTakeFileName(take), success: false, NoExportFolderReason);
                return AutoExportResult.NoExportFolderConfigured;
            }

            var exportDirectory = GetExportDirectory(
                settings.TakeExportFolderPath,
                settings.TakeExportSubfolderOption,
                take);
            // Creating a folder that already exists does nothing, and nested subfolders such as
            // date then recording name are created in one call.
            exportDirectory.Create();

            var fileNameWithoutExtension = FileStorageService.GetTakeFileName(take);
            // The name is built from the take name and the .take extension inside the final export
            // folder, and the same name is later written to the history.
            fileName = FileNameUtils.GetUniqueFileName(exportDirectory.FullName, fileNameWithoutExtension, ".take");
            var exportFile = new FileInfo(Path.Combine(exportDirectory.FullName, fileName));
            var options = new TakeExporterOptions
            {
                OverwriteAutomatically = true,
            };

            Log.Model.Trace("Auto-exporting take file {takeId} to {path}", take.Id, exportFile.FullName);
            // The export is synchronous, so Task.Run moves it off the caller's thread; the token
            // only prevents the work from starting if cancellation is already requested and does
            // not stop an export already running.
            var exportedFile = await Task.Run(
                () => TakeExporter.Export(take, exportFile, options),
                cancellationToken).ConfigureAwait(false);
            // A null result is recorded as a failure but returns Completed without throwing, so
            // ExportAsync cannot tell it apart from success.
            if (exportedFile is null)
            {
                _historyService.RecordOperation(AutoExportOperationType.ExportTake, fileName, success: false, ExportFailedReason);
                return AutoExportResult.Completed;
            }

            _historyService.RecordOperation(AutoExportOperationType.ExportTake, fileName, success: true);
            return AutoExportResult.Completed;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Model.Warn(ex, "Auto-export take file failed for take {takeId}", take.Id);
            _historyService.RecordOperation(AutoExportOperationType.ExportTake, fileName, success: false, ex.Message);
            throw;
        }
    }

    private async Task<AutoExportResult> ExportRawDataAsync(Take take, AutoExportSettings settings, CancellationToken cancellationToken)
    {
        // Raw-data history entries use the take name without an extension, since the exporter
        // chooses the actual output file names.
        var fileName = FileStorageService.GetTakeFileName(take);
        try
        {
            if (string.IsNullOrWhiteSpace(settings.RawDataExportFolderPath))
            {
                Log.Model.Warn("Auto-export of raw data is enabled but no export folder is configured");
                _historyService.RecordOperation(AutoExportOperationType.ExportRawData, fileName, success: false, NoExportFolderReason);
                return AutoExportResult.NoExportFolderConfigured;
            }

            var exportDirectory = GetExportDirectory(
                settings.RawDataExportFolderPath,
                settings.RawDataExportSubfolderOption,
                take);
            exportDirectory.Create();

            var types = BuildRawDataExportTypes(settings);
            // For example, with raw data, key metrics and pressure data all unchecked, the mask
            // stays None; this is recorded as a failure but reported as Completed, not as a
            // missing folder.
            if (types == TsvDataTypeEnum.None)
            {
                Log.Model.Warn("Auto-export raw data enabled but no data types selected");
                _historyService.RecordOperation(AutoExportOperationType.ExportRawData, fileName, success: false, "No data types selected");
                return AutoExportResult.Completed;
            }

            Log.Model.Trace(
                "Auto-exporting raw data for take {takeId} to {exportDir}, types: {types}",
                take.Id, exportDirectory.FullName, types.ToString());

            await _tsvDataExporter
                .ExportAsync(
                    exportDirectory,
                    [take.Id],
                    types,
                    settings.RawDataOptionGroupKeyMetricsChecked,
                    // The export folder above already holds the subfolder the settings ask for.
                    createSubdirectory: false,
                    // Auto-export must not trigger modal UI (progress dialog).
                    showProgress: false,
                    // Unless each take gets a folder of its own, the files are prefixed with the
                    // recording name, so takes sharing the folder do not overwrite each other.
                    prefixFilesWithRecordingName: settings.RawDataExportSubfolderOption
                        is not (AutoExportSubfolderOption.ByRecordingName
                        or AutoExportSubfolderOption.ByDateAndRecordingName),
                    cancellationToken)
                .ConfigureAwait(false);

            Log.Model.Trace("Auto-export raw data completed for take {takeId}", take.Id);
            _historyService.RecordOperation(AutoExportOperationType.ExportRawData, fileName, success: true);
            return AutoExportResult.Completed;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Model.Warn(ex, "Auto-export raw data failed for take {takeId}", take.Id);
            _historyService.RecordOperation(AutoExportOperationType.ExportRawData, fileName, success: false, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Builds the target folder from the settings; for example, ByDateAndRecordingName gives
    /// base/yyyy-MM-dd/take name, ByDate gives base/yyyy-MM-dd, and None or any unlisted value
    /// gives the base folder itself.
    /// </summary>
    internal static DirectoryInfo GetExportDirectory(
        string baseFolderPath,
        AutoExportSubfolderOption subfolderOption,
        Take take)
    {
        var subfolderName = subfolderOption switch
        {
            AutoExportSubfolderOption.ByDateAndRecordingName => Path.Combine(
                take.Date.ToString("yyyy-MM-dd"),
                FileStorageService.GetTakeFileName(take)),
            AutoExportSubfolderOption.ByRecordingName => FileStorageService.GetTakeFileName(take),
            AutoExportSubfolderOption.ByDate => take.Date.ToString("yyyy-MM-dd"),
            AutoExportSubfolderOption.None => string.Empty,
            _ => string.Empty
        };

        // An empty subfolder name returns the base folder unchanged rather than combining it with
        // an empty segment.
        return string.IsNullOrEmpty(subfolderName)
            ? new DirectoryInfo(baseFolderPath)
            : new DirectoryInfo(Path.Combine(baseFolderPath, subfolderName));
    }

    /// <summary>
    /// Turns the checkboxes into one flags value by OR-ing one flag for each checked option; for
    /// example, raw data and pressure data checked gives RawData | PressureData. The key-metrics
    /// flag comes from RawDataOptionKeyMetricsChecked, which is a separate setting from the group
    /// key-metrics option passed to the exporter.
    /// </summary>
    internal static TsvDataTypeEnum BuildRawDataExportTypes(AutoExportSettings settings)
    {
        var types = TsvDataTypeEnum.None;
        if (settings.RawDataOptionRawDataChecked)
        {
            types |= TsvDataTypeEnum.RawData;
        }

        if (settings.RawDataOptionKeyMetricsChecked)
        {
            types |= TsvDataTypeEnum.KeyMetrics;
        }

        if (settings.RawDataOptionPressureDataChecked)
        {
            types |= TsvDataTypeEnum.PressureData;
        }

        // This only removes Video, which is only ever added together with the raw-data
        // group.
        if (!settings.RawDataOptionIncludeVideoChecked)
        {
            // The optional video tsv file only applies when raw data is also being exported.
            types &= ~TsvDataTypeEnum.Video;
        }

        // The mask can still be None here, which ExportRawDataAsync treats as nothing to export.
        return types;
    }
}
