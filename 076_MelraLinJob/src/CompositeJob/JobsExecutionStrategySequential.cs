/*
 * Runs child jobs one at a time in enumeration order, reporting before each start and once after
 * the last one finishes. For jobs A then B, the lists at report time are completed [] and running
 * [A]; then completed [A] and running [B]; then completed [A, B] and running [].
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Job.CompositeJob
{
	public class JobsExecutionStrategySequential : JobsExecutionStrategyBase
	{
		protected internal override async Task ExecuteJobs(IEnumerable<IJob> jobs,
			IProgress<ICompositeJobProgress> progress,
			CancellationToken cancellationToken = new CancellationToken())
		{
			var complete = new List<IJob>();
			var inprogress = new List<IJob>();
			var remaining = new List<IJob>();

			foreach (var job in jobs)
			{
				inprogress.Add(job);
				progress.Report(new CompositeJobProgress
				{
					Completed = new ReadOnlyCollection<IJob>(complete),
					Inprogress = new ReadOnlyCollection<IJob>(inprogress),
					Remaining = new ReadOnlyCollection<IJob>(remaining),
				});
				await job.Start();
				inprogress.Remove(job);
				complete.Add(job);
			}

			// With no jobs, this is the only report, and all its lists are empty.
			progress.Report(new CompositeJobProgress
			{
				Completed = new ReadOnlyCollection<IJob>(complete),
				Inprogress = new ReadOnlyCollection<IJob>(inprogress),
				Remaining = new ReadOnlyCollection<IJob>(remaining),
			});
		}
	}
}
