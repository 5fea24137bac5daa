using System;
using System.Threading;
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

		/// <summary>
		/// Awaits the task for at most the timeout. When it passes first, cts (if given) is cancelled,
		/// the task is awaited to its end (its fault ignored) and TimeoutException is thrown; a
		/// cancellation of cts before the timeout surfaces as TaskCanceledException.
		/// </summary>
		public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, CancellationTokenSource cts = null)
		{
			await ((Task)task).WithTimeout(timeout, cts).ConfigureAwait(false);
			return await task.ConfigureAwait(false);
		}

		/// <inheritdoc cref="WithTimeout{T}(Task{T}, TimeSpan, CancellationTokenSource)"/>
		public static async Task WithTimeout(this Task task, TimeSpan timeout, CancellationTokenSource cts = null)
		{
			if (task == null) throw new ArgumentNullException(nameof(task));

			using var delayCts = CancellationTokenSource.CreateLinkedTokenSource(cts?.Token ?? CancellationToken.None);
			var deadline = Task.Delay(timeout, delayCts.Token);
			if (await Task.WhenAny(deadline, task).ConfigureAwait(false) == task)
			{
				delayCts.Cancel();
				await task.ConfigureAwait(false);
				return;
			}

			if (deadline.IsCanceled)
				throw new TaskCanceledException();

			cts.CancelSafe();
			await task.AwaitSafe().ConfigureAwait(false);
			throw new TimeoutException("Task timed out.");
		}

		/// <summary>
		/// Cancels the source, ignoring a source that is null or already disposed.
		/// </summary>
		public static void CancelSafe(this CancellationTokenSource cts)
		{
			if (cts == null) return;
			try
			{
				cts.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Awaits the task to its end without throwing its fault or cancellation.
		/// </summary>
		public static async Task AwaitSafe(this Task task)
		{
			if (task == null) return;
			try
			{
				await task.ConfigureAwait(false);
			}
			catch (Exception)
			{
			}
		}
	}
}
