using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelnoRen.Licensing.Utilities;

public static class LicensingTaskUtils
{
	/// <summary>
	/// Returns a new Task that will finish as soon as one of the specified tasks finishes successfully.  Or if all of these tasks fail, then the returned task fails.
	/// </summary>
	/// <typeparam name="TResult">The type of the return value for both the source tasks and the generated task.</typeparam>
	/// <param name="tasks">The collection of tasks to complete when any of them have completed.</param>
	/// <returns>A task that finishes as soon as any of the source tasks finishes with TaskStatus.RanToCompletion.  If all tasks fail, then these errors are aggregated
	/// into an AggregateException that is reported on the result task.</returns>
	public static Task<TResult> FirstSuccessfulTask<TResult>(IEnumerable<Task<TResult>> tasks)
	{
		ArgumentNullException.ThrowIfNull(tasks);

		// Materialized once so the sequence is enumerated a single time and can be scanned again
		// for exceptions.
		var taskList = tasks as IList<Task<TResult>> ?? tasks.ToList();
		if (taskList.Count == 0)
		{
			throw new ArgumentException("Cannot be empty.", nameof(tasks));
		}

		// Counted down under the lock on tcs, because continuations may run concurrently.
		int remainingTasks = taskList.Count;
		var tcs = new TaskCompletionSource<TResult>();
		foreach (var t in taskList)
		{
			t.ContinueWith(t =>
			{
				lock (tcs)
				{
					// Decremented before the status check so that successes count too. The last
					// continuation therefore knows every task has finished.
					bool isLast = --remainingTasks == 0;

					if (t.Status == TaskStatus.RanToCompletion)
					{
						// This was successful - set result & abort.
						tcs.TrySetResult(t.Result);

						return;
					}

					// This must have failed. If it's the last failure then set exception.
					if (isLast)
					{
						// Collected only on the last failure, when every task is done. Cancelled
						// tasks contribute no exception.
						var exceptions = from task in taskList where task.IsFaulted from e in task.Exception!.InnerExceptions select e;
						tcs.TrySetException(new AggregateException(exceptions));
					}
					else
					{
						// Marks earlier failures as observed so they are not reported as
						// unobserved task exceptions.
						t.Exception?.Handle(e => true);
					}
				}
			}, TaskScheduler.Current);
		}

		return tcs.Task;
	}
}
