/*
 * Adds an outgoing progress sink to jobs, both with and without a typed result.
 */
using System;

namespace MelraLin.Job
{
	public interface IProgressJob<TProgress> : IJob
	{
		IProgress<TProgress> Progress { get; }
	}

	public interface IProgressJob<TProgress, TReturn> : IJob<TReturn>
	{
		IProgress<TProgress> Progress { get; }
	}
}
