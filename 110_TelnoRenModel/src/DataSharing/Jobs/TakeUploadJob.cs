using MotionCatalyst.Logging;
using Quartz;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Extensions;
using TelnoRen.Model.Persistence.Export;
using System.Runtime.CompilerServices;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToInformation;

namespace TelnoRen.Model.DataSharing.Jobs;

/// <summary>
/// Quartz job that packages eligible takes and uploads them to Collect.
/// </summary>
/// <remarks>
/// This job fetches available takes, exports each one into a temporary archive, and hands it
/// to the upload model. After each successful upload the take records are updated to reflect the
/// outcome. The job terminates early if the daily quota has been met.
/// </remarks>
public sealed class TakeUploadJob : IJob
{
	private readonly IDataSharingUploadModel _dataSharingUploadModel;
	private readonly IApplicationPaths _applicationPaths;
	private readonly IDbRepository _dbRepository;
	private readonly IDataSharingModel _dataSharingModel;
	private readonly IDiskSpaceCheckerService _diskSpaceChecker;

	/// <summary>
	/// Default trigger that schedules the job to consider upload work one minute after it is created.
	/// </summary>
	public static readonly ITrigger DefaultTrigger = TriggerBuilder.Create()
		.StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
		.Build();

	/// <summary>
	/// Initializes the job with the services required for take packaging and upload.
	/// </summary>
	/// <param name="dataSharingUploadModel">Uploads exported take archives.</param>
	/// <param name="applicationPaths">Provides the temporary directories used during take export.</param>
	/// <param name="dbRepository">Data access used to track upload status for take records.</param>
	/// <param name="dataSharingModel">Domain model that exposes take selection criteria and quota information.</param>
	/// <param name="diskSpaceChecker">Service responsible for validating disk space before exporting takes.</param>
	public TakeUploadJob(
		IDataSharingUploadModel dataSharingUploadModel,
		IApplicationPaths applicationPaths,
		IDbRepository dbRepository,
		IDataSharingModel dataSharingModel,
		IDiskSpaceCheckerService diskSpaceChecker)
	{
		_dataSharingUploadModel = dataSharingUploadModel;
		_applicationPaths = applicationPaths;
		_dbRepository = dbRepository;
		_dataSharingModel = dataSharingModel;
		_diskSpaceChecker = diskSpaceChecker;
	}

	/// <summary>
	/// Executes the upload cycle: validates quota, exports each eligible take, and
	/// uploads it to Collect. After the cycle completes
	/// it schedules the next execution according to the data sharing model's guidance
	/// or defers until the next UTC day if quota is exhausted.
	/// </summary>
	/// <param name="context">Quartz execution context for the firing job.</param>
	public async Task Execute(IJobExecutionContext context)
	{
		// Returns without rescheduling, so a disabled data sharing setting leaves the job idle
		// until it is scheduled again.
		if (!_dataSharingModel.IsCollectActivated())
		{
			return;
		}

		var quotaExceeded = await _dataSharingModel.CheckQuotaExceeded().ConfigureAwait(false);
		if (quotaExceeded)
		{
			Log.Model.Warn("Skipping take export/upload cycle because daily quota is exceeded.");
			// Next firing is at 00:00 UTC of the following day, for example a check at 22:30 UTC
			// on any day fires again 90 minutes later.
			var tomorrow = DateTime.UtcNow.Date.AddDays(1);
			var nextExec = new DateTimeOffset(tomorrow, TimeSpan.Zero);
			await context.RescheduleNextExecution(nextExec).ConfigureAwait(false);
			return;
		}

		var takesPerCriteria = await _dataSharingModel.GetAvailableTakesForUpload().ConfigureAwait(false);
		// Treats a dictionary holding only empty take lists the same as an empty one, so no temp
		// directory is created for a run with nothing to do.
		if (takesPerCriteria.Count == 0 || takesPerCriteria.All(kv => kv.Value.Count == 0))
		{
			Log.Model.Info("No takes available for upload. Skipping upload cycle.");
			// still reschedule to the next execution
			var fallbackNext = await _dataSharingModel.GetNextExecutionTime().ConfigureAwait(false);
			// GetNextExecutionTime is treated as local time and converted, so the resulting offset
			// is always zero.
			var sched = new DateTimeOffset(fallbackNext.ToUniversalTime(), TimeSpan.Zero);
			await context.RescheduleNextExecution(sched).ConfigureAwait(false);
			return;
		}

		var exportOptions = new TakeExporterOptions
		{
			OverwriteAutomatically = true,
			IncludeOwner = true,
			IncludeStats = true,
			IncludeCalibrationHistory = true
		};

		// Create a unique temporary directory for this job execution
		// This prevents file locking issues in concurrent environments
		var uniqueTempDir = $"TakeUploadTemp_{Guid.NewGuid()}";
		var uploadTempDir = new DirectoryInfo(Path.Combine(_applicationPaths.TempDir.FullName, uniqueTempDir));
		uploadTempDir.Create();
		Log.Model.Debug($"Created unique upload temp directory: {uploadTempDir.FullName}");

		// Flatten all takes across the dictionary into a single list of (Take, CriteriaKey) pairs
		var allTakesWithCriteria = takesPerCriteria
			.SelectMany(kv => kv.Value, (kv, take) => new { kv.Key, Take = take })
			.ToList();

		foreach (var eligibleTake in allTakesWithCriteria)
		{
			var take = eligibleTake.Take;

			FileInfo? takeExported = null;
			// The GUID suffix gives every attempt its own file even when the same take id appears
			// under several criteria.
			var uniqueFilename = $"{take.id}_{Guid.NewGuid()}.take";
			var tempTakeFilePath = Path.Combine(uploadTempDir.FullName, uniqueFilename);

			try
			{
				// Estimate required space for export (use 1GB as conservative estimate for take archives)
				var estimatedTakeSize = 1.Gigabytes();
				// The check runs before every take, not once per run, because earlier exports in
				// this loop consume the same disk.
				if (!_diskSpaceChecker.HasSufficientSpace(_applicationPaths.TempDir.FullName, estimatedTakeSize, out var availableSpace))
				{
					var availableGB = availableSpace.ToString("0.## GB");
					var requiredGB = estimatedTakeSize.ToString("0.## GB");
					Log.Model.Warn($"Insufficient disk space for take {take.id} export. Available: {availableGB}, Required: {requiredGB}. Rescheduling job for later.");
					
					// Reschedule for 1 hour from now
					var retryTime = DateTimeOffset.UtcNow.AddHours(1);
					await context.RescheduleNextExecution(retryTime).ConfigureAwait(false);
					// This return skips the temp directory cleanup below; files already exported
					// are deleted by their own finally blocks, but the unique directory itself
					// stays behind.
					return; // Exit the job, will retry later
				}
				
				// STEP 1: Export to unique filename (overwrite=true ensures no conflicts)
				Log.Model.Debug($"Attempting to export take {take.id} to temporary file {tempTakeFilePath}");
				takeExported = TakeExporter.Export(take, uploadTempDir, uniqueFilename, exportOptions);

				if (takeExported == null || !File.Exists(takeExported.FullName))
				{
					Log.Model.Warn($"Exporting take {take.id} did not produce a file at {tempTakeFilePath}. Skipping upload.");
					// The finally block still runs on continue, deleting any partial file at the
					// expected path.
					continue;
				}
				
				Log.Model.Debug($"Take {take.id} exported successfully to {takeExported.FullName}, size: {takeExported.Length}. Attempting upload.");
				await _dataSharingUploadModel.UploadTakeAsync(takeExported).ConfigureAwait(false);
				
				Log.Model.Debug($"Take {take.id} uploaded successfully from {takeExported.FullName}. Updating database.");
				// The database is marked only after UploadTakeAsync completes, so an upload
				// failure leaves the take eligible for the next cycle.
				await _dbRepository.DoAsync(
					db => db.UpdateTakeCollectAsUploaded(take.id)
				).ConfigureAwait(false);
				
				Log.Model.Info($"Successfully exported, uploaded, and updated DB for take {take.id}.");

				// After successful processing, re-check quota. If reached, break the loop to conserve resources.
				quotaExceeded = await _dataSharingModel.CheckQuotaExceeded().ConfigureAwait(false);
				// The updated flag is read again after the loop to choose between tomorrow's UTC
				// midnight and the model's next time.
				if (quotaExceeded)
				{
					Log.Model.Info($"Daily quota reached after uploading take {take.id}. Stopping current cycle.");
					break;
				}
			}
			catch (Exception ex)
			{
				// takeExported is assigned only after Export returns, so null here means the
				// failure happened during the space check or the export.
				if (takeExported == null)
				{
					Log.Model.Error(ex, $"Failed to export take '{take.id}' to temporary file {tempTakeFilePath}.");
				}
				else
				{
					Log.Model.Error(ex, $"Failed to process take '{take.id}' after export (upload or DB failed). Temp file: {tempTakeFilePath}");
				}
				// Continue to the next take on failure
			}
			finally
			{
				// STEP 2: Best-effort cleanup of individual temp file
				var fileToDelete = takeExported?.FullName ?? tempTakeFilePath;
				// When the export threw, takeExported is null and the predicted path is tried,
				// covering a partly written file.
				if (File.Exists(fileToDelete))
				{
					try
					{
						File.Delete(fileToDelete);
						Log.Model.Trace($"Deleted temporary take file {fileToDelete}");
					}
					catch (Exception ex)
					{
						Log.Model.Warn(ex, $"Failed to delete temporary take file {fileToDelete}. It might be locked.");
					}
				}
			}
		}

		// Cleanup: Delete the unique temp directory and all files
		try
		{
			if (Directory.Exists(uploadTempDir.FullName))
			{
				try
				{
					// Try to delete the unique directory and all its contents
					uploadTempDir.Delete(recursive: true);
					Log.Model.Debug($"Unique upload temp directory {uploadTempDir.FullName} cleaned up successfully");
				}
				catch (Exception ex)
				{
					Log.Model.Warn(ex, $"Failed to delete upload temp directory: {uploadTempDir.FullName}");
				}
			}
		}
		catch (Exception ex)
		{
			Log.Model.Error(ex, "Error during upload temp directory cleanup");
		}

		// After processing is finished, reschedule the next run according to the model suggestions
		DateTimeOffset nextUtc;
		// quotaExceeded is true here only if the in-loop check saw the quota reached, because the
		// start-of-run check returns early.
		if (quotaExceeded)
		{
			var tomorrow = DateTime.UtcNow.Date.AddDays(1);
			nextUtc = new DateTimeOffset(tomorrow, TimeSpan.Zero);
		}
		else
		{
			var nextLocal = await _dataSharingModel.GetNextExecutionTime().ConfigureAwait(false);
			nextUtc = new DateTimeOffset(nextLocal.ToUniversalTime(), TimeSpan.Zero);
		}
		await context.RescheduleNextExecution(nextUtc).ConfigureAwait(false);
	}
}
