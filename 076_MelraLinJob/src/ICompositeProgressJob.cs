/*
 * Composite job contracts that add, to the progress job interfaces, a progress object receiving
 * snapshots of child job status.
 */
using System;

namespace MelraLin.Job
{
	using MelraLin.Job.CompositeJob;
	public interface ICompositeProgressJob<T> : IProgressJob<T>
	{
		Progress<ICompositeJobProgress> ChildJobsProgress { get; }
	}

	public interface ICompositeProgressJob<P, T> : IProgressJob<P, T>
	{
		Progress<ICompositeJobProgress> ChildJobsProgress { get; }
	}
}
