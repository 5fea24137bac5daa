using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelraLin.Collect.LaunchMonitor
{
    public static class WhenAnyExt
    {
        /// <summary>
        /// Given a set of tasks return the first result, in order of completion, for which predicate returns true, or default if none does.
        /// </summary>
        public static async Task<T> WhenAnyOrDefaultAsync<T>(this IEnumerable<Task<T>> tasks, Func<T, bool> predicate)
        {
            // Materialized once so each task is enumerated and started only once, and so completed
            // tasks can be dropped from a private copy.
            var remainingTasks = tasks.ToList();

            while (remainingTasks.Any())
            {
                var task = await Task.WhenAny(remainingTasks);
                // Awaiting the completed task rethrows its exception, so one faulted task ends the
                // whole search.
                var value = await task;

                if (predicate(value))
                    return value;

                // Without removing the finished task, WhenAny would return it immediately again
                // and loop forever.
                remainingTasks = remainingTasks.Except(new[] { task }).ToList();
            }

            return default(T);
        }
    }
}
