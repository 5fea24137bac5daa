/*
 * Defines a startable asynchronous job with observable state, a cancellation source and a task to
 * wait on; the generic form hides the task members to expose a typed result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Job
{
	public interface IJob
	{
		CancellationTokenSource CancellationTokenSource { get; }
		JobState State { get; }
		event Action<JobState> StateChanged;
		Task WaitTask { get; }
		Task Start(TaskScheduler taskScheduler = null);
	}

	public enum JobState
	{
		NotStarted,
		Started,
		Done
	}

	public interface IJob<TReturn> : IJob
	{
		new Task<TReturn> WaitTask { get; }
		new Task<TReturn> Start(TaskScheduler taskScheduler = null);
	}
}
