/*
 * Runs one piece of asynchronous work a single time and exposes its outcome through a task
 * completion source, so callers can await WaitTask separately from Start. Start takes an async
 * lock, moves the state from NotStarted to Started and schedules StartInternal on a TaskFactory
 * bound to the job's cancellation token and the optional scheduler. StartInternal awaits the
 * subclass's DoWork, copies its result, cancellation or exception into the completion source,
 * marks the job Done and then surfaces that outcome by awaiting the source. Each state change is
 * logged and raised through StateChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Logging;
using Nito.AsyncEx;

namespace MelraLin.Job.BaseJob
{
	public abstract class BaseJob<TResult> : IJob<TResult>
	{
		#region Lifetime

		protected BaseJob(CancellationToken cancellationToken = default(CancellationToken))
		{
			_logger = LogManager.GetLogger(GetType());

			_logger.Trace($"()");

			var parentCancellationTokenSource = new CancellationTokenSource();

			// The resulting token is cancelled either by calling Cancel on CancellationTokenSource
			// or by the caller's token.
			CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(parentCancellationTokenSource.Token, cancellationToken);

			_tcs = new TaskCompletionSource<TResult>();
		}

		public async Task<TResult> Start(TaskScheduler taskScheduler = null)
		{
			using (await _lock.LockAsync().ConfigureAwait(false))
			{
				// The state never goes back to NotStarted, so a second call throws even after the
				// job is Done.
				if (State != JobState.NotStarted)
				{
					throw new Exception("Job already started");
				}

				State = JobState.Started;

				TResult result;

				try
				{
					// If the token is already cancelled, the factory never runs StartInternal and
					// the task ends canceled; Unwrap flattens the Task<Task<TResult>> that
					// StartNew returns for an async delegate.
					result = await RunOnScheduler(new TaskFactory(CancellationTokenSource.Token, TaskCreationOptions.DenyChildAttach, TaskContinuationOptions.None, taskScheduler), StartInternal).ConfigureAwait(false);
				}
				catch (OperationCanceledException) when (!_tcs.Task.IsCompleted)
				{
					// The factory skipped StartInternal because the token was already cancelled.
					_tcs.TrySetCanceled();

					// Only this path sets Done itself; when StartInternal ran, its finally already
					// did, and the completed source makes the filter let the exception pass
					// unchanged.
					State = JobState.Done;

					throw;
				}

				return result;
			}
		}

		Task IJob.Start(TaskScheduler taskScheduler) => Start(taskScheduler);

		protected abstract Task<TResult> DoWork(CancellationToken cancellationToken = default(CancellationToken));

		#endregion

		#region Varialbes

		private readonly AsyncLock _lock = new AsyncLock();

		private readonly ILog _logger;

		private readonly TaskCompletionSource<TResult> _tcs;

		private JobState _state;

		/// <summary>
		/// Completes when the job finishes, whoever called Start.
		/// </summary>
		public Task<TResult> WaitTask => _tcs.Task;

		Task IJob.WaitTask => _tcs.Task;

		#endregion

		#region Properties

		public JobState State
		{
			get => _state;
			private set
			{
				_state = value;

				_logger.Trace($"State: {_state}");

				StateChanged(value);
			}
		}

		public CancellationTokenSource CancellationTokenSource { get; }

		#endregion

		#region Delegates

		/// <summary>
		/// The no-op handler means raising the event needs no null check.
		/// </summary>
		public event Action<JobState> StateChanged = _ => { };

		#endregion

		#region Helpers

		private static Task<T> RunOnScheduler<T>(TaskFactory taskFactory, Func<Task<T>> func)
		{
			return taskFactory.StartNew(func).Unwrap();
		}

		private async Task<TResult> StartInternal()
		{
			try
			{
				var result = await DoWork(CancellationTokenSource.Token);

				_tcs.SetResult(result);
			}
			catch (OperationCanceledException)
			{
				// A cancelled DoWork completes WaitTask as canceled rather than faulted.
				_tcs.SetCanceled();
			}
			catch (Exception e)
			{
				_tcs.SetException(e);
			}
			finally
			{
				// Done is set only after the completion source is set, so StateChanged handlers
				// already see WaitTask complete.
				State = JobState.Done;
			}

			// Awaiting the source rethrows the stored exception or a TaskCanceledException, so
			// Start's caller sees the same outcome as WaitTask.
			var innerResult = await _tcs.Task;

			return innerResult;
		}

		#endregion
	}
}
