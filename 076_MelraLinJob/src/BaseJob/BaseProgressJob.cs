/*
 * Adds progress reporting on top of BaseJob: the caller's progress sink is wrapped so the latest
 * value is kept in LastProgress, and subclasses report through ReportProgress. The first class
 * fixes the job result to object; the second keeps a caller-chosen result type.
 */
using System;
using System.Threading;
using MelraLin.Utils.Extensions;

namespace MelraLin.Job.BaseJob
{
	public abstract class BaseProgressJob<TProgress> : BaseJob<object>, IProgressJob<TProgress>
	{
		protected BaseProgressJob(IProgress<TProgress> progress, CancellationToken cancellationToken) : base(cancellationToken)
		{
			// The transform lambda stores each value it receives in LastProgress and returns it
			// unchanged.
			Progress = progress.CreateTransformProgress(v =>
			{
				LastProgress = v;

				return v;
			});
		}

		public IProgress<TProgress> Progress { get; }

		public TProgress LastProgress { get; private set; }

		protected void ReportProgress(TProgress progress)
		{
			// A null Progress makes reporting a no-op.
			Progress?.Report(progress);
		}
	}

	public abstract class BaseProgressJob<TProgress, TReturn> : BaseJob<TReturn>, IProgressJob<TProgress, TReturn>
	{
		protected BaseProgressJob(IProgress<TProgress> progress, CancellationToken cancellationToken) : base(cancellationToken)
		{
			// Same wrapping as the object-result variant above.
			Progress = progress.CreateTransformProgress(v =>
			{
				LastProgress = v;

				return v;
			});
		}

		public IProgress<TProgress> Progress { get; }

		public TProgress LastProgress { get; private set; }

		protected void ReportProgress(TProgress progress)
		{
			Progress?.Report(progress);
		}
	}
}
