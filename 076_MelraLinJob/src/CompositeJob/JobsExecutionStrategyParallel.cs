/*
 * Starts every child job at once and completes when all have finished, reporting a snapshot after
 * each start and each completion. Each job's wrapper task calls Start, adds the job to the running
 * list, awaits it, then moves it to the completed list. The lists are fields shared by all the
 * wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Job.CompositeJob;

namespace MelraLin.Job.CompositeJob
{
	public class JobsExecutionStrategyParallel : JobsExecutionStrategyBase
	{
		readonly List<IJob> _completed = new List<IJob>();

		readonly List<IJob> _inprogress = new List<IJob>();

		readonly List<IJob> _remaining = new List<IJob>();

		protected internal override async Task ExecuteJobs(IEnumerable<IJob> jobs, IProgress<ICompositeJobProgress> progress,
			CancellationToken cancellationToken = new CancellationToken())
		{
			var jobList = jobs.ToList();

			ReportProgress(progress);

			// Select is lazy; Task.WhenAll enumerates it once, and that is when each job is
			// actually started.
			var tasks = jobList.Select(job => GenerateTask(job, progress));

			await Task.WhenAll(tasks);

		}

		private async Task GenerateTask(IJob job, IProgress<ICompositeJobProgress> progress)
		{
			// If Start throws, the exception faults this wrapper task and surfaces from
			// Task.WhenAll, and the job is never listed.
			var t = job.Start();
			ReportInprogress(job, progress);
			await t;
			ReportCompleted(job, progress);
		}

		void ReportCompleted(IJob job, IProgress<ICompositeJobProgress> progress)
		{
			// Jobs finish on parallel continuations, so the lists are changed under one lock.
			lock (_inprogress)
			{
				_inprogress.Remove(job);
				_completed.Add(job);
			}
			ReportProgress(progress);
		}

		void ReportInprogress(IJob job, IProgress<ICompositeJobProgress> progress)
		{
			lock (_inprogress)
			{
				_inprogress.Add(job);
			}
			ReportProgress(progress);
		}

		void ReportProgress(IProgress<ICompositeJobProgress> progress)
		{
			progress.Report(new CompositeJobProgress
			{
				Completed = new ReadOnlyCollection<IJob>(_completed),
				Inprogress = new ReadOnlyCollection<IJob>(_inprogress),
				Remaining = new ReadOnlyCollection<IJob>(_remaining)
			});
		}
	}
}
