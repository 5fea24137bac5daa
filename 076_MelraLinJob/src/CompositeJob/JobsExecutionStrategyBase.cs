/*
 * Abstract contract through which a composite job hands its child jobs and a snapshot progress
 * sink to a scheduling policy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Job.CompositeJob;

namespace MelraLin.Job.CompositeJob
{
	public abstract class JobsExecutionStrategyBase
	{
		protected internal abstract Task ExecuteJobs(IEnumerable<IJob> jobs, IProgress<ICompositeJobProgress> progress, CancellationToken cancellationToken = default(CancellationToken));
	}
}
