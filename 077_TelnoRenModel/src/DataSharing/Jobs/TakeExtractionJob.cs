/*
 * Exports each take that is due for data collection to the temporary data-sharing folder, records
 * it as extracted, and then reschedules this Quartz job. Execute returns early when collection is
 * off or the daily quota is already used. ExtractTakes reads each take in a read-only unit of work
 * and exports it with the license owner attached. It then records the file size in a separate
 * writing unit of work. The quota is checked again after every take, and the batch stops as soon
 * as it is exceeded.
 */
using Quartz;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Persistence.Export;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MotionCatalyst.Logging;
using OwnerEntity = MelraLin.MotionCatalyst.DomainModel.Entities.Owners.Owner;

namespace TelnoRen.Model.DataSharing.Jobs
{
	/// <summary>
	/// Quartz job that extracts the takes available for data collection.
	///
	/// Each execution does one batch of extractions, stopping when the daily quota is exceeded, and then reschedules
	/// itself for the next execution time.
	/// </summary>
	public sealed class TakeExtractionJob : IJob
	{
		// Runs one minute after the trigger is created.
		public static readonly ITrigger DefaultTrigger = TriggerBuilder.Create()
			.StartAt(DateTimeOffset.UtcNow.AddMinutes(1))
			.Build();

		private readonly IDataSharingModel dataSharingModel;
		private readonly IApplicationPaths applicationPaths;
		private readonly ILicenseService licenseService;
		private readonly IUnitOfWork unitOfWork;

		public TakeExtractionJob(
			IDataSharingModel dataSharingModel,
			IApplicationPaths applicationPaths,
			ILicenseService licenseService,
			IUnitOfWork unitOfWork)
		{
			this.dataSharingModel = dataSharingModel;
			this.applicationPaths = applicationPaths;
			this.licenseService = licenseService;
			this.unitOfWork = unitOfWork;
		}

		public async Task Execute(IJobExecutionContext context)
		{
			if (!dataSharingModel.IsCollectActivated())
			{
				return;
			}

			// When the quota is exceeded here, IsDailyQuotaExceeded has already moved the next run
			// to the start of the next day, so this returns without doing the later rescheduling.
			if (await IsDailyQuotaExceeded(context))
			{
				return;
			}

			await ExtractTakes(context.CancellationToken).ConfigureAwait(false);

			var nextExecutionTime = await dataSharingModel.GetNextExecutionTime().ConfigureAwait(false);
			// This also runs when the loop stopped because the quota was exceeded, so the model's
			// next execution time applies in that case.
			await context.RescheduleNextExecution(nextExecutionTime).ConfigureAwait(false);
		}

		private async Task ExtractTakes(CancellationToken cancellationToken)
		{
			var availableTakes = await dataSharingModel.GetAvailableTakesForUpload().ConfigureAwait(false);
			var exportOptions = new TakeExporterOptions
			{
				OverwriteAutomatically = true,
				IncludeOwner = true,
				IncludeStats = true,
				IncludeCalibrationHistory = true,
			};

			// Flattens criteria-to-takes into pairs, for example {A:[1,2], B:[3]} gives (A,1),
			// (A,2), (B,3); a take listed under two criteria is exported and recorded once per
			// criterion.
			foreach (var item in availableTakes
				.SelectMany(kv => kv.Value, (kv, take) => new { Criteria = kv.Key, Take = take }))
			{
				if (cancellationToken.IsCancellationRequested)
				{
					Log.Model.Info("Extraction cycle cancelled by scheduler shutdown. Stopping before the next take.");
					break;
				}

				var takeId = item.Take;
				var criteria = item.Criteria;

				try
				{
					// A read-only session: the work only reads the database and writes an export file.
					var takeExported = await unitOfWork.DoReadOnlyAsync(ctx =>
					{
						var take = ctx.GetTake(takeId);

						if (take == null)
						{
							Log.Model.Warn($"Take {takeId} no longer exists in the database. Skipping extraction.");
							return null;
						}

						// The exported owner always comes from the license information, not from
						// whatever the take already holds.
						take.Owner = new OwnerEntity
						{
							Name = licenseService.LicenseInformation.Owner,
							Email = licenseService.LicenseInformation.OwnerEmail,
						};

						return TakeExporter.Export(
							take,
							applicationPaths.TempDataSharingDir,
							null,
							exportOptions);
					}).ConfigureAwait(false);

					// A null result from a missing take, or a file that is not on disk, leaves the
					// take unrecorded.
					if (takeExported != null && File.Exists(takeExported.FullName))
					{
						await unitOfWork.DoAsync(ctx =>
							ctx.UpdateTakeCollectAsExtracted(takeId, criteria, takeExported.Length)
						).ConfigureAwait(false);
					}
				}
				catch (Exception ex) when (cancellationToken.IsCancellationRequested)
				{
					// Failures caused by shutdown are logged as warnings, and the loop keeps going
					// to the quota check and then the cancellation check.
					Log.Model.Warn(ex, $"Take {takeId} was not extracted because the application is shutting down.");
				}
				catch (Exception ex)
				{
					Log.Model.Error(ex, $"Failed to extract take '{takeId}' for data collection.");
				}

				// Re-check between takes so extraction stops once the quota is exceeded.
				if (await IsDailyQuotaExceeded().ConfigureAwait(false))
				{
					break;
				}
			}
		}

		/// <summary>
		/// The in-loop call passes no context, so it only reports and leaves rescheduling to
		/// Execute.
		/// </summary>
		private async Task<bool> IsDailyQuotaExceeded(IJobExecutionContext context = null)
		{
			var quotaExceeded = await dataSharingModel.CheckQuotaExceeded().ConfigureAwait(false);

			if (quotaExceeded && context != null)
			{
				await context.RescheduleNextExecution(DateTime.Today.AddDays(1)).ConfigureAwait(false);
			}

			return quotaExceeded;
		}
	}
}
