using System;
using System.Threading.Tasks;

namespace MelraLin.Utils.Extensions
{
	public static class TaskExtensions
	{
		/// <summary>
		/// Lets a task run on without awaiting it. Its fault is observed, so it never surfaces as an
		/// unobserved task exception, and is handed to onError when one is given; a cancellation is
		/// not a fault. The returned task completes after that.
		/// </summary>
		public static Task ForgetAsync(this Task task, Action<Exception> onError = null)
		{
			if (task == null) throw new ArgumentNullException(nameof(task));

			return task.ContinueWith(t =>
			{
				var exception = t.Exception;
				if (!t.IsFaulted || exception == null)
					return;
				onError?.Invoke(exception.InnerExceptions.Count == 1 ? exception.InnerException : exception);
			}, TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>
		/// Turns a task without a result into one with a result: it completes with the given result
		/// once the task has completed, and faults or is canceled as the task is.
		/// </summary>
		public static async Task<T> WrapAsTask<T>(this Task task, T result = default)
		{
			if (task == null) throw new ArgumentNullException(nameof(task));

			await task.ConfigureAwait(false);
			return result;
		}
	}
}
