/*
 * Awaits tasks in completion order and returns the first result the predicate accepts, or default
 * when none does or the sequence is empty.
 */
namespace MelraLin.Collect.Core;

public static class WhenAnyExt
{
    public static async Task<T> WhenAnyOrDefaultAsync<T>(this IEnumerable<Task<T>> tasks, Func<T, bool> predicate)
    {
        var remainingTasks = tasks.ToList();

        while (remainingTasks.Any())
        {
            var task = await Task.WhenAny(remainingTasks);
            // A faulted task rethrows here, ending the search.
            var value = await task;

            if (predicate(value))
                return value;

            remainingTasks = remainingTasks.Except(new[] { task }).ToList();
        }

        return default!;
    }
}
