/*
 * Provides abstract bases for jobs made of child jobs. When the job's work runs, the subclass's
 * GenerateChildJobs yields the children and the chosen execution strategy runs them.
 * ChildJobsProgress receives the strategy's snapshots of completed, running and remaining
 * children. The first variant returns null once the children are done; the second calls
 * GetReturnValue after the strategy's task completes, so a subclass can build its result from
 * state the children left behind.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Job.BaseJob;

namespace MelraLin.Job.CompositeJob
{
	/// <summary>
	/// Base class for composite job requiring progress but not a return value
	/// </summary>
	/// <typeparam name="TProgress">Type of progress object</typeparam>
	public abstract class BaseCompositeProgressJob<TProgress> : BaseProgressJob<TProgress>, ICompositeProgressJob<TProgress>
	{
		protected BaseCompositeProgressJob(IProgress<TProgress> progress,
			JobsExecutionStrategyBase executionStrategy = null,
			CancellationToken cancellationToken = default(CancellationToken))
			: base(progress, cancellationToken)
		{
			// With no strategy given, children run one after another. The strategy instance is
			// kept for the job's lifetime and is used by every DoWork call.
			this._executionStrategy = executionStrategy ?? new JobsExecutionStrategySequential();
			// Progress<T> captures the synchronization context current when it is constructed, so
			// child progress handlers are raised on the context that built this job, not on the
			// threads running the children.
			this.ChildJobsProgress = new Progress<ICompositeJobProgress>();
		}
		private readonly JobsExecutionStrategyBase _executionStrategy;
		public Progress<ICompositeJobProgress> ChildJobsProgress { get; }

		protected override async Task<object> DoWork(CancellationToken cancellationToken = default(CancellationToken))
		{
			await ProcessChildJobs(this.ChildJobsProgress, cancellationToken);
			return null;
		}

		protected abstract IEnumerable<IJob> GenerateChildJobs(CancellationToken cancellationToken = default(CancellationToken));

		private async Task ProcessChildJobs(IProgress<ICompositeJobProgress> jobProgress,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			var childJobs = this.GenerateChildJobs(cancellationToken);
			await _executionStrategy.ExecuteJobs(childJobs, jobProgress, cancellationToken);
		}
	}

	/// <summary>
	/// Base class for composite job requiring both progress and a return value
	/// </summary>
	/// <typeparam name="TProgress">Type of progress object</typeparam>
	/// <typeparam name="TReturn">Type of return value</typeparam>
	public abstract class BaseCompositeProgressJob<TProgress, TReturn> : BaseProgressJob<TProgress, TReturn>, ICompositeProgressJob<TProgress, TReturn>
	{
		protected BaseCompositeProgressJob(Progress<TProgress> progress,
			JobsExecutionStrategyBase executionStrategy = null,
			CancellationToken cancellationToken = default(CancellationToken))
			: base(progress, cancellationToken)
		{
			this._executionStrategy = executionStrategy ?? new JobsExecutionStrategySequential();
			this.ChildJobsProgress = new Progress<ICompositeJobProgress>();
		}
		private readonly JobsExecutionStrategyBase _executionStrategy;
		public Progress<ICompositeJobProgress> ChildJobsProgress { get; }

		protected override async Task<TReturn> DoWork(CancellationToken cancellationToken = default(CancellationToken))
		{
			return await ProcessChildJobs(this.ChildJobsProgress, cancellationToken);
		}

		private async Task<TReturn> ProcessChildJobs(IProgress<ICompositeJobProgress> jobProgress,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			var childJobs = this.GenerateChildJobs(cancellationToken);
			await _executionStrategy.ExecuteJobs(childJobs, jobProgress, cancellationToken);
			return GetReturnValue();
		}

		protected abstract IEnumerable<IJob> GenerateChildJobs(CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Runs only once ExecuteJobs has completed without throwing, so every child has been
		/// awaited by then.
		/// </summary>
		protected abstract TReturn GetReturnValue();
	}
}
