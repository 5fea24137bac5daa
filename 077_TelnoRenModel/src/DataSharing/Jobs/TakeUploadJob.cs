/*
 * Runs as a Quartz job that exports each take waiting for upload to a temporary .take file,
 * uploads that file and then marks the take as uploaded in the database. Execute first checks that
 * collection is active and that the daily quota is not used up, then takes the pending take ids
 * grouped by endpoint and processes them one after another inside a temp folder created for this
 * run. For each take it checks disk space, sets the licence owner on the take, exports it in a
 * read-only unit of work, uploads it, records the upload and checks the quota again. Each take's
 * temp file is removed in a finally block, the run's folder is removed after the loop, and most
 * exits call RescheduleNextExecution so the job queues its own next run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToInformation;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Owners;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Quartz;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DataSharing;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Model.Services.Email;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces.DataSharing;

namespace TelnoRen.Model.DataSharing.Jobs;

public sealed class TakeUploadJob(
    IDataSharingUploadModel dataSharingUploadModel,
    IApplicationPaths applicationPaths,
    IUnitOfWork unitOfWork,
    IDataSharingModel dataSharingModel,
    IDiskSpaceCheckerService diskSpaceChecker,
    ILicenseService licenseService) : IJob
{
    /// <summary>
    /// A trigger with no schedule fires once. Because the field is static, the start time is fixed
    /// when the type is initialised: one minute after that moment, not one minute after the trigger
    /// is scheduled.
    /// </summary>
    public static readonly ITrigger DefaultTrigger =
        TriggerBuilder.Create()
            .StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
            .Build();

    private readonly IDataSharingUploadModel _dataSharingUploadModel = dataSharingUploadModel;
    private readonly IApplicationPaths _applicationPaths = applicationPaths;
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    private readonly IDataSharingModel _dataSharingModel = dataSharingModel;
    private readonly IDiskSpaceCheckerService _diskSpaceChecker = diskSpaceChecker;
    private readonly ILicenseService _licenseService = licenseService;

    public async Task Execute(IJobExecutionContext context)
    {
        // Returns without rescheduling, so no further run is queued from here.
        if (!_dataSharingModel.IsCollectActivated())
        {
            return;
        }

        var quotaReached = await _dataSharingModel.CheckQuotaExceeded().ConfigureAwait(false);
        if (quotaReached)
        {
            Log.Model.Warn("Skipping take export/upload cycle because daily quota is exceeded.");
            // The next run is set to midnight UTC of the following day. For example, a check at
            // 15:40 UTC gives 00:00 UTC of the next day.
            var nextDay = DateTime.UtcNow.Date.AddDays(1);
            await context.RescheduleNextExecution(new DateTimeOffset(nextDay, TimeSpan.Zero)).ConfigureAwait(false);
            return;
        }

        // Get available takes per endpoint [endpointId, takeIds]
        var availableTakes = await _dataSharingModel.GetAvailableTakesForUpload().ConfigureAwait(false);

        // Handles both an empty map and a map whose endpoints all have empty take lists.
        if (availableTakes.Count == 0 || availableTakes.All(kv => kv.Value.Count == 0))
        {
            Log.Model.Info("No takes available for upload. Skipping upload cycle.");
            var nextExecutionTime = await _dataSharingModel.GetNextExecutionTime()
                                                .ConfigureAwait(false);
            // ToUniversalTime gives a Utc-kind value, which is what the DateTimeOffset constructor
            // needs when the offset is zero.
            await context.RescheduleNextExecution(new DateTimeOffset(nextExecutionTime.ToUniversalTime(), TimeSpan.Zero))
                                .ConfigureAwait(false);
            return;
        }

        var exportOptions = new TakeExporterOptions
        {
            OverwriteAutomatically = true,
            IncludeOwner = true,
            IncludeStats = true,
            IncludeCalibrationHistory = true
        };

        // Create a unique folder for this upload cycle.
        // This prevents conflicts with GUI exports and other background tasks
        var uniqueUploadFolderId = $"TakeUploadTemp_{Guid.NewGuid()}";
        // Every take file of this run goes here. The folder is deleted recursively after the loop.
        var uploadTempDir = new DirectoryInfo(Path.Combine(_applicationPaths.TempDir.FullName, uniqueUploadFolderId));
        uploadTempDir.Create();
        Log.Model.Debug($"Created unique upload temp directory: {uploadTempDir.FullName}");

        // Enumerate pending takes across all endpoints (empty endpoints contribute nothing), ordered by endpoint.
        var takesToUpload = availableTakes
            .SelectMany(kv => kv.Value, (kv, takeId) => (EndpointId: kv.Key, TakeId: takeId))
            .ToList();

        foreach (var entry in takesToUpload)
        {
            var takeId = entry.TakeId;
            // The take id is copied into its own local before the lambdas, catch blocks and log
            // messages below use it.
            int exportedTakeId = takeId;
            FileInfo exportedFileInfo = null;
            // A GUID keeps names unique even when the same take is exported twice. For take 42 the
            // name is "42_<guid>.take".
            var tempTakeFileName = $"{exportedTakeId}_{Guid.NewGuid()}.take";
            // This is the expected path. The finally block falls back to it when the export
            // returned no FileInfo.
            var tempExportPath = Path.Combine(uploadTempDir.FullName, tempTakeFileName);

            // Cooperative cancellation: stop BEFORE starting the next take, so a take that is
            // currently being uploaded or written to the database always runs to completion.
            if (context.CancellationToken.IsCancellationRequested)
            {
                Log.Model.Info("Upload cycle cancelled by scheduler shutdown. Stopping before the next take.");
                break;
            }

            try
            {
                // Insufficient disk space: reschedule and abort the cycle.
                var requiredSpace = 1.Gigabytes();
                // At least 1 GB must be free in the temp directory. The check runs again before
                // every take, not once per run.
                if (!_diskSpaceChecker.HasSufficientSpace(_applicationPaths.TempDir.FullName, requiredSpace, out Information availableSpace))
                {
                    // If space runs out, the run stops and is rescheduled one hour ahead. The
                    // finally block still deletes this take's file.
                    Log.Model.Warn($"Insufficient disk space for take {exportedTakeId} export. Available: {availableSpace.ToString("0.## GB")}, Required: {requiredSpace.ToString("0.## GB")}. Rescheduling job for later.");
                    var nextAttemptTime = DateTimeOffset.UtcNow.AddHours(1);
                    await context.RescheduleNextExecution(nextAttemptTime).ConfigureAwait(false);
                    return;
                }

                // Take ownership for this export from the licence information.
                var owner = new Owner
                {
                    Name = _licenseService.LicenseInformation?.Owner,
                    Email = _licenseService.LicenseInformation?.OwnerEmail
                };

                // The data lake needs an owner name and email per take. If the licence carries
                // none, the take cannot be attributed and is skipped (it stays pending).
                var hasName = !string.IsNullOrWhiteSpace(owner.Name);
                var hasEmail = !string.IsNullOrWhiteSpace(owner.Email);
                if (!hasName || !hasEmail)
                {
                    // Names the missing part. If both are missing the text is "name or email"; if
                    // only the name is present it is "email".
                    var missing = !hasName && !hasEmail ? "name or email" : hasName ? "email" : "name";
                    Log.Model.Warn($"Take {exportedTakeId} is not uploaded: the licence has no owner {missing}, which the data lake needs. It stays pending.");
                    continue;
                }

                Log.Model.Debug($"Attempting to export take {exportedTakeId} to temporary file {tempExportPath}");

                var takeWasDeleted = false;
                // The take is loaded and exported in a read-only unit of work. The owner is set on
                // the loaded entity only so that it goes into the export.
                exportedFileInfo = await _unitOfWork.DoReadOnlyAsync<FileInfo>(ctx =>
                {
                    Take take = ctx.GetTake(exportedTakeId);
                    if (take is null)
                    {
                        // This flag is captured by the lambda. It lets a deleted take be told
                        // apart from an exporter that returned null.
                        takeWasDeleted = true;
                        return null;
                    }

                    take.Owner = owner;
                    return TakeExporter.Export(take, uploadTempDir, tempTakeFileName, exportOptions);
                }).ConfigureAwait(false);

                if (takeWasDeleted)
                {
                    Log.Model.Warn($"Take {exportedTakeId} no longer exists in the database. Skipping upload.");
                    continue;
                }

                // Either case skips the upload. The finally block still tries to delete whatever
                // file exists at the path.
                if (exportedFileInfo == null || !File.Exists(exportedFileInfo.FullName))
                {
                    Log.Model.Warn($"Exporting take {exportedTakeId} did not produce a file at {tempExportPath}. Skipping upload.");
                    continue;
                }

                Log.Model.Debug($"Take {exportedTakeId} exported successfully to {exportedFileInfo.FullName}, size: {exportedFileInfo.Length}. Attempting upload.");

                // Cancellation after the export but before the upload throws here. The first catch
                // filter then handles it, and the take stays pending.
                context.CancellationToken.ThrowIfCancellationRequested();
                await _dataSharingUploadModel.UploadTakeAsync(exportedFileInfo, context.CancellationToken).ConfigureAwait(false);

                Log.Model.Debug($"Take {exportedTakeId} uploaded successfully from {exportedFileInfo.FullName}. Updating database.");

                // The take is marked uploaded, and the session flushed, only after UploadTakeAsync
                // returns. A failed upload never marks it.
                await _unitOfWork.DoAsync(
                    ctx => ctx.UpdateTakeCollectAsUploaded(exportedTakeId),
                    SessionFlushAction.Flush).ConfigureAwait(false);

                Log.Model.Info($"Successfully exported, uploaded, and updated DB for take {exportedTakeId}.");

                // The quota is checked after every successful upload. The result also picks the
                // rescheduling time at the end.
                quotaReached = await _dataSharingModel.CheckQuotaExceeded().ConfigureAwait(false);
                if (quotaReached)
                {
                    Log.Model.Info($"Daily quota reached after uploading take {exportedTakeId}. Stopping current cycle.");
                    break;
                }
            }
            catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
            {
                // Cancelled by scheduler shutdown mid-upload: the take is not uploaded, so it stays
                // pending and is retried in the next cycle. This is an orderly stop, not a failure.
                Log.Model.Info($"Upload of take {exportedTakeId} cancelled by scheduler shutdown. It is retried in the next cycle.");
            }
            catch (Exception ex) when (context.CancellationToken.IsCancellationRequested)
            {
                // Any other failure caused by the shutdown (e.g. a DB error wrapping the cancellation).
                // The take is not marked uploaded, so it is retried in the next cycle.
                Log.Model.Warn(ex, $"Take {exportedTakeId} was not processed because the application is shutting down.");
            }
            catch (DataSharingUploadTokenException tokenEx)
            {
                // The data lake did not issue an upload token for this take. Stop this upload cycle;
                // the take stays pending and is retried in a later cycle.
                var cause = tokenEx.ResponseBody is not null
                    ? $", response '{tokenEx.ResponseBody}'"
                    : $": {(tokenEx.StatusCode is { } tokenStatusCode ? $"HTTP {(int)tokenStatusCode}" : "no response (network error)")}";
                // Builds the cause text from what the exception holds. With a response body it is
                // ", response '…'"; otherwise, with a status such as 503, it is ": HTTP 503"; with
                // neither it is ": no response (network error)".
                Log.Model.Warn(tokenEx, $"No upload token for take {exportedTakeId}{cause}. Stopping this upload cycle.");
                // Leaves the loop, so folder cleanup and normal rescheduling still run.
                break;
            }
            catch (Exception ex) when (IsNetworkFailure(ex))
            {
                // No internet: do not log as an error; the take stays pending and is retried later.
                Log.Model.Warn(ex, $"Upload of take '{exportedTakeId}' failed because of a network error. It stays pending and is retried in the next cycle.");
            }
            catch (Exception ex)
            {
                // A null exportedFileInfo means the failure happened during or before export.
                // Otherwise it happened in the upload or the database update.
                var stage = exportedFileInfo is null
                    ? $"Failed to export take '{exportedTakeId}' to temporary file {tempExportPath}."
                    : $"Failed to process take '{exportedTakeId}' after export (upload or DB failed). Temp file: {tempExportPath}";
                Log.Model.Error(ex, stage);
            }
            finally
            {
                // IMPORTANT: ALWAYS clean up the temporary file in this finally block.
                var fileToDelete = exportedFileInfo?.FullName ?? tempExportPath;
                // Uses the path of the exported file if there is one, otherwise the expected path.
                // A file written under that path by a failed export is removed as well.
                if (File.Exists(fileToDelete))
                {
                    try
                    {
                        File.Delete(fileToDelete);
                        Log.Model.Trace($"Deleted temporary take file {fileToDelete}");
                    }
                    catch (Exception deleteEx)
                    {
                        // A delete failure is only logged. The recursive folder delete after the
                        // loop tries again.
                        Log.Model.Warn(deleteEx, $"Failed to delete temporary take file {fileToDelete}. It might be locked.");
                    }
                }
            }
        }

        // IMPORTANT: Clean up the unique upload temp directory
        try
        {
            if (Directory.Exists(uploadTempDir.FullName))
            {
                try
                {
                    // Recursive, so it also removes any take files whose single delete failed.
                    uploadTempDir.Delete(true);
                    Log.Model.Debug($"Unique upload temp directory {uploadTempDir.FullName} cleaned up successfully");
                }
                catch (Exception cleanupEx)
                {
                    Log.Model.Warn(cleanupEx, $"Failed to delete upload temp directory: {uploadTempDir.FullName}");
                }
            }
        }
        catch (Exception cleanupEx)
        {
            Log.Model.Error(cleanupEx, "Error during upload temp directory cleanup");
        }

        // Reaching this point means the first quota check passed. quotaReached can be true here
        // only when the loop stopped after an upload used up the quota, and then the next run is
        // midnight UTC.
        var nextExecution = quotaReached
            ? new DateTimeOffset(DateTime.UtcNow.Date.AddDays(1), TimeSpan.Zero)
            : new DateTimeOffset((await _dataSharingModel.GetNextExecutionTime().ConfigureAwait(false)).ToUniversalTime(), TimeSpan.Zero);
        await context.RescheduleNextExecution(nextExecution)
                     .ConfigureAwait(false);
    }

    /// <summary>
    /// Counts transient network failures as classified by MailException, plus a
    /// TaskCanceledException wrapping a TimeoutException, which is how HttpClient reports a request
    /// timeout. The catch that uses this comes after the shutdown filters, so cancellation during
    /// shutdown never reaches it.
    /// </summary>
    private static bool IsNetworkFailure(Exception error)
        => MailException.IsTransientNetworkFailure(error)
           || (error is TaskCanceledException && error.InnerException is TimeoutException);
}
