using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace MelraLin.Utils
{
    public static class TaskUtils
    {
        /// <summary>
        /// Returns the result of the first Task to complete successfully. Iff no Tasks succeed, throws an 
        /// Aggregate exception containing all the failures thrown by the Tasks.
        /// </summary>
        public static Task<TResult> FirstSuccessfulTask<TResult>(IEnumerable<Task<TResult>> tasks)
        {
            if (tasks == null) throw new ArgumentNullException("tasks");

            // Materialized once so a lazy sequence is not enumerated again, which could start new
            // tasks. The failure aggregation reads this same list.
            var taskList = tasks as IList<Task<TResult>> ?? tasks.ToList();
            int remainingTasks = taskList.Count;
            if (taskList.Count == 0) throw new ArgumentException("Cannot be empty.", "tasks");

            var tcs = new TaskCompletionSource<TResult>();

            foreach (var task in taskList)
            {
                task.ContinueWith(t =>
                {
                    // Continuations may run concurrently, and the lock guards the shared
                    // countdown.
                    lock (tcs)
                    {
                        // Every finished task counts, successes included, so zero means all have
                        // finished.
                        bool allTasksFinished = (--remainingTasks) == 0;

                        // If we got a successful result, set the TCS result to it.
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            // TrySetResult is used because later successes also reach here, and
                            // only the first one wins.
                            tcs.TrySetResult(t.Result);

                            // If all tasks have finished and none succeeded, set a combined Exception from all the 
                            // failures' Exception objects.
                        }
                        else if (allTasksFinished)
                        {
                            // This does nothing if an earlier task succeeded. Canceled tasks add
                            // no exceptions.
                            var exceptions = taskList
                                .SelectMany(t2 => t2.Exception?.InnerExceptions ?? Enumerable.Empty<Exception>())
                                .Where(e => e != null);
                            tcs.TrySetException(new AggregateException(exceptions));

                            // Otherwise, swallow this exception.
                        }
                        else task.Exception?.Handle(ex => true);
                    }
                });
            }

            return tcs.Task;
        }

        public static void OnError(this Task task, Action<Exception> onError)
        {
            task.GetAwaiter().OnCompleted(() =>
            {
                if (task.Exception != null)
                    onError((Exception) task.Exception);
            });
        }

        public static void RethrowExceptions(this Task task)
        {
            // Throws from the completion callback, not to this method's caller, which returns at
            // once.
            task.GetAwaiter().OnCompleted(() =>
            {
                if (task.Exception != null)
                    throw task.Exception;
            });
        }
    }
}
