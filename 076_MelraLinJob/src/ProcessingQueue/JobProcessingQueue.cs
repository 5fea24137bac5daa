/*
 * Runs queued jobs one at a time in list order on a long-running background loop started by the
 * constructor. Inserts and priority changes lock the shared list and set an async manual-reset
 * signal; the loop waits on the signal, takes the head job without removing it, awaits its Start,
 * then removes it and completes the wrapper's completion source with success, cancellation or the
 * exception. When the list is empty the loop resets the signal and waits again. Dispose clears the
 * run flag and sets the signal so the loop can see the flag. JobsCollectionChanged fires after
 * inserts and after each processed job.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using MelraLin.Logging;

namespace MelraLin.Job.ProcessingQueue
{
	public sealed class JobProcessingQueue<T> : IDisposable
		where T: class, IJob
	{
		#region Lifetime

		public JobProcessingQueue(TaskScheduler taskScheduler = null)
		{
			_runProcessing = true;

			// The lambda is async, so StartNew returns a Task<Task>; LongRunning covers the work
			// only up to the first await, and the returned task is deliberately discarded.
			var _ = Task.Factory.StartNew(async () =>
			{
				await ProcessJobs();

				_logger.Info("Processing task finished");
			}, CancellationToken.None, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, taskScheduler ?? TaskScheduler.Default);
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				_runProcessing = false;

				// Wakes the loop so it rechecks _runProcessing; with an empty list it resets the
				// signal and exits, otherwise it finishes the head job before leaving.
				_hasJobSignal.Set();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion

		#region Jobs CUD operations

		public ReadOnlyCollection<IJobProcessingQueueJob<T>> Jobs
		{
			get
			{
				lock (_jobs)
				{
					// Returns a copy taken under the lock, so later queue changes do not show in
					// it.
					return new ReadOnlyCollection<IJobProcessingQueueJob<T>>(_jobs.Cast<IJobProcessingQueueJob<T>>().ToList());
				}
			}
		}

		public IJobProcessingQueueJob<T> CancelJob(Func<IJobProcessingQueueJob<T>, bool> findFunc)
		{
			var job = GetJob(findFunc);

			if (job != null)
			{
				// The job stays in the list; the loop removes it once its Start ends.
				job.Job.CancellationTokenSource.Cancel();

				return job;
			}

			return null;
		}

		public IJobProcessingQueueJob<T> GetJob(Func<IJobProcessingQueueJob<T>, bool> findFunc)
		{
			lock (_jobs)
			{
				return _jobs.FirstOrDefault(findFunc);
			}
		}

		public void IncreasePriority(IJobProcessingQueueJob<T> existingJob)
		{
			lock (_jobs)
			{
				// If the job is not in the list, Remove does nothing and Insert still adds it at
				// the front; the casts throw for wrappers not created by this queue.
				_jobs.Remove((JobProcessingQueueJob<T>)existingJob);
				_jobs.Insert(0, (JobProcessingQueueJob<T>)existingJob);
			}

			_hasJobSignal.Set();
		}

		public void InsertJobAtBeginning(IJobProcessingQueueJob<T> job)
		{
			lock (_jobs)
			{
				_jobs.Insert(0, (JobProcessingQueueJob<T>)job);
			}

			_hasJobSignal.Set();

			RaiseVideoUploadJobsCollectionChanged();
		}

		public IJobProcessingQueueJob<T> InsertJobAtEnd(T job)
		{
			var videoUploadJobQueueJob = new JobProcessingQueueJob<T>(job);

			lock (_jobs)
			{
				// Inserting at Count appends to the end.
				_jobs.Insert(_jobs.Count, videoUploadJobQueueJob);
			}

			_hasJobSignal.Set();

			RaiseVideoUploadJobsCollectionChanged();

			return videoUploadJobQueueJob;
		}

		public void InsertJobAtEnd(IJobProcessingQueueJob<T> job)
		{
			lock (_jobs)
			{
				_jobs.Insert(_jobs.Count, (JobProcessingQueueJob<T>)job);
			}

			_hasJobSignal.Set();

			RaiseVideoUploadJobsCollectionChanged();
		}

		#endregion

		#region Processing

		private async Task ProcessJobs()
		{
			while (_runProcessing)
			{
				// The signal is manual-reset, so it stays set while jobs remain and the loop runs
				// them back to back without waiting.
				await _hasJobSignal.WaitAsync();

				JobProcessingQueueJob<T> job;
				lock (_jobs)
				{
					// The head is peeked, not removed, so a running job still appears in Jobs.
					job = _jobs.FirstOrDefault();
				}

				if (job == null)
				{
					// Resetting only when the list is empty makes the next wait block until an
					// insert sets the signal again.
					_hasJobSignal.Reset();
					continue;
				}

				try
				{
					await job.Job.Start();

					lock (_jobs)
					{
						_jobs.Remove(job);
					}

					job.TaskCompletionSource.SetResult();
				}
				catch (TaskCanceledException)
				{
					lock (_jobs)
					{
						_jobs.Remove(job);
					}

					// Waiters on WaitTask see cancellation, and only an info line is logged.
					job.TaskCompletionSource.SetCanceled();

					_logger.Info("ProcessJob(): Job canceled");
				}
				catch (OperationCanceledException)
				{
					lock (_jobs)
					{
						_jobs.Remove(job);
					}

					job.TaskCompletionSource.SetCanceled();

					_logger.Info("ProcessJob(): Job canceled");
				}
				catch (AggregateException ae)
				{
					lock (_jobs)
					{
						_jobs.Remove(job);
					}

					// WaitTask receives the aggregate as is; the helper then logs each inner
					// failure that is not a cancellation.
					job.TaskCompletionSource.SetException(ae);

					HandleAggregateException(ae);

					_logger.Error(ae, "ProcessJob(): Job failed");
				}
				catch (Exception e)
				{
					lock (_jobs)
					{
						_jobs.Remove(job);
					}

					job.TaskCompletionSource.SetException(e);

					_logger.Error(e, "ProcessJob(): Job failed");
				}
				finally
				{
					// Raised after every job, whatever its outcome, since the job has left the
					// list.
					RaiseVideoUploadJobsCollectionChanged();
				}
			}
		}

		private void HandleAggregateException(AggregateException ae)
		{
			try
			{
				// Inner aggregates recurse and count as handled; any false return makes Handle
				// throw a new AggregateException of the unhandled ones, which the catch below
				// logs.
				ae.Handle(e =>
				{
					if (e is AggregateException recursiveAe)
					{
						HandleAggregateException(recursiveAe);
					}
					else if (!(e is OperationCanceledException))
					{
						_logger.Error(e, $"HandleAggregateException(): Job failed");

						return false;
					}

					return true;
				});
			}
			catch (Exception e)
			{
				_logger.Error(e, $"HandleAggregateException(): Job failed");
			}
		}

		#endregion

		#region Events

		public event EventHandler JobsCollectionChanged;

		private void RaiseVideoUploadJobsCollectionChanged()
		{
			// Subscribers receive null instead of an EventArgs instance.
			JobsCollectionChanged?.Invoke(this, null);
		}

		#endregion

		#region Variables

		private bool _runProcessing;

		private bool _isDisposed;

		/// <summary>
		/// Starts unset, so the loop waits until the first insert.
		/// </summary>
		private readonly AsyncManualResetEvent _hasJobSignal = new AsyncManualResetEvent(false);

		private readonly List<JobProcessingQueueJob<T>> _jobs = new List<JobProcessingQueueJob<T>>();

		private readonly ILog _logger = LogManager.GetLogger<JobProcessingQueue<T>>();

		#endregion

		#region Structures

		private class JobProcessingQueueJob<TJob> : IJobProcessingQueueJob<TJob>
			where TJob : IJob
		{
			#region Lifetime

			public JobProcessingQueueJob(TJob job)
			{
				Job = job;
			}

			public TJob Job { get; }

			#endregion

			#region Results

			/// <summary>
			/// Completes when the loop finishes this job, with its success, cancellation or
			/// exception.
			/// </summary>
			public Task WaitTask => TaskCompletionSource.Task;

			#endregion

			#region Variables

			public TaskCompletionSource TaskCompletionSource { get; } = new TaskCompletionSource();

			#endregion
		}

		#endregion
	}
}
