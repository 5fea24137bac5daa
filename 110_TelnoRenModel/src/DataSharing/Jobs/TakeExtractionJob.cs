using MelraLin.MotionCatalyst.DomainModel.Entities;
using MotionCatalyst.Logging;
using Quartz;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Extensions;
using TelnoRen.Model.Persistence.Export;
using System.Runtime.CompilerServices;

namespace TelnoRen.Model.DataSharing.Jobs;

/// <summary>
/// Quartz job that extracts eligible takes from the local database
/// so they can be packaged and submitted to Collect.
/// </summary>
/// <remarks>
/// This job checks whether data sharing is active, queries the
/// takes available for upload and exports them to the data sharing
/// temporary directory.
/// </remarks>
public sealed class TakeExtractionJob : IJob
{
	private readonly IDataSharingModel _dataSharingModel;
	private readonly IApplicationPaths _applicationPaths;
	private readonly IDbRepository _dbRepository;

	/// <summary>
	/// Trigger used when the job is first scheduled.
	/// Fires after a short delay and then defers to the model to compute its next window.
	/// </summary>
	public static readonly ITrigger DefaultTrigger = TriggerBuilder.Create()
		.StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
		.Build();

	/// <summary>
	/// Constructs the job with the required dependencies injected by Quartz.
	/// </summary>
	/// <param name="dataSharingModel">Model responsible for determining which takes should be exported.</param>
	/// <param name="applicationPaths">Provides temporary directories used while exporting take archives.</param>
	/// <param name="dbRepository">Database access used to update take export status.</param>
	public TakeExtractionJob(
		IDataSharingModel dataSharingModel,
		IApplicationPaths applicationPaths,
		IDbRepository dbRepository)
	{
		_dataSharingModel = dataSharingModel;
		_applicationPaths = applicationPaths;
		_dbRepository = dbRepository;
	}

	/// <summary>
	/// Performs the extraction run: selects eligible takes and packages them into
	/// temporary archives.
	/// </summary>
	/// <param name="context">Quartz execution context for the firing job.</param>
	/// <remarks>
	/// The method skips work when data sharing is disabled or when the daily quota
	/// has been exceeded. After a run completes it schedules the next trigger using
	/// the model's recommended execution time.
	/// </remarks>
	public async Task Execute(IJobExecutionContext context)
	{
		// When data sharing is off the job returns without rescheduling, so it does not fire again
		// until something schedules it anew.
		if (!_dataSharingModel.IsCollectActivated())
		{
			return;
		}

		// Passing the context means an exhausted quota also moves the next firing to midnight
		// local time tomorrow (DateTime.Today), unlike the upload job, which uses UTC midnight.
		if (await IsDailyQuotaExceeded(context))
		{
			return;
		}

		// Reached only when the quota was still open at the start, so the per-take checks inside
		// cannot reschedule on their own.
		await ExtractTakes().ConfigureAwait(false);

		var nextExecution = await _dataSharingModel.GetNextExecutionTime().ConfigureAwait(false);
		await context.RescheduleNextExecution(nextExecution).ConfigureAwait(false);
	}

	/// <summary>
	/// Enumerates all eligible takes grouped by allowed upload criteria and exports
	/// them to temporary archives. Each export updates the database to reflect that
	/// the take has been extracted for upload.
	/// </summary>
	/// <returns>A task that completes once every eligible take attempt has been processed.</returns>
	private async Task ExtractTakes()
	{
		var takesPerCriteria = await _dataSharingModel.GetAvailableTakesForUpload().ConfigureAwait(false);
		var exportOptions = new TakeExporterOptions
		{
			OverwriteAutomatically = true,
			IncludeOwner = true,
			IncludeStats = true,
			IncludeCalibrationHistory = true
		};

		// Flattens criteria to takes while keeping each take's criteria key, since the database
		// update records which criteria the take was extracted under.
		var potentialTakes = takesPerCriteria
			.SelectMany(kv => kv.Value, (kv, take) => new { kv.Key, Take = take })
			.ToList();

		foreach (var eligibleTake in potentialTakes)
		{
			var take = eligibleTake.Take;
			var criteria = eligibleTake.Key;

			try
			{
				// Passing null as the file name leaves naming to the exporter; with
				// OverwriteAutomatically, a take exported earlier to the same directory is
				// replaced rather than failing.
				var takeExported = TakeExporter.Export(take, _applicationPaths.TempDataSharingDir, null, exportOptions);
				// A missing file is skipped without marking the take, so it stays eligible and is
				// picked up again on a later run.
				if (takeExported == null || !File.Exists(takeExported.FullName))
				{
					continue;
				}

				// The exported file's length is stored here, so this must follow a confirmed
				// export; a failure here is logged and the take stays unmarked.
				await _dbRepository.DoAsync(
					db => db.UpdateTakeCollectAsExtracted(take.id, criteria, takeExported.Length)
				).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, $"Failed to extract take '{take.id}' for data collection.");
			}

			// Called without a context so that hitting the quota mid-run only stops the loop; the
			// reschedule after the loop still applies.
			var quotaExceeded = await IsDailyQuotaExceeded().ConfigureAwait(false);
			if (quotaExceeded)
			{
				break; // stop processing more takes if the daily quota is exceeded
			}
		}
	}

	/// <summary>
	/// Asks the data sharing model whether the daily upload quota has been met.
	/// When the limit is reached it reschedules the job for the next day.
	/// </summary>
	/// <param name="context">Optional job context used to reschedule the job.</param>
	/// <returns>True when the quota is exhausted, false otherwise.</returns>
	private async Task<bool> IsDailyQuotaExceeded(IJobExecutionContext? context = null)
	{
		// Rescheduling happens only when a context is supplied, meaning only for the pre-run check
		// in Execute.
		var exceeded = await _dataSharingModel.CheckQuotaExceeded().ConfigureAwait(false);
		if (exceeded && context != null)
		{
			await context.RescheduleNextExecution(DateTime.Today.AddDays(1)).ConfigureAwait(false);
		}

		return exceeded;
	}
}
