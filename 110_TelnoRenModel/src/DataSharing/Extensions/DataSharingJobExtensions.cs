/*
 * Reschedules the running Quartz job to fire once at a given time by swapping its trigger for a
 * new one.
 */
using Quartz;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.DataSharing.Extensions;

public static class DataSharingJobExtensions
{
	public static async Task RescheduleNextExecution(this IJobExecutionContext context, DateTimeOffset nextExecution)
	{
		// Once cancellation is requested the current trigger is left as it is.
		if (context.CancellationToken.IsCancellationRequested)
		{
			return;
		}

		var jobExecution = context.Trigger;
		// The new trigger reuses the old key, so RescheduleJob replaces it in place.
		var newTrigger = TriggerBuilder.Create()
			.WithIdentity(jobExecution.Key)
			.StartAt(nextExecution)
			.ForJob(context.JobDetail.Key)
			.Build();

		await context.Scheduler.RescheduleJob(jobExecution.Key, newTrigger)
			.ConfigureAwait(false);
	}
}
