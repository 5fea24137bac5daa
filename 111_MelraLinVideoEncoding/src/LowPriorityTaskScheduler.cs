/*
 * Runs tasks on a fixed set of dedicated background threads with a chosen apartment state and
 * priority, so at most that many tasks run at once. Queued tasks go into a blocking collection
 * that every worker drains until adding is completed. Dispose completes adding, joins each worker
 * and only then disposes the collection, so it has to be called from a thread outside the pool. A
 * task runs inline only on a thread whose apartment state and priority match the workers'.
 */
using System.Collections.Concurrent;

namespace MelraLin.Video.Encoding;

public sealed class LowPriorityTaskScheduler : TaskScheduler, IDisposable
{
    public LowPriorityTaskScheduler(int numberOfThreads, ApartmentState apartmentState = ApartmentState.MTA, ThreadPriority threadPriority = ThreadPriority.BelowNormal)
    {
        _apartmentState = apartmentState;
        _threadPriority = threadPriority;
        // A count of zero or less throws before any thread is created.
        ArgumentOutOfRangeException.ThrowIfLessThan(numberOfThreads, 1, nameof(numberOfThreads));

        _tasks = new BlockingCollection<Task>();
        _threads = Enumerable.Range(0, numberOfThreads)
            .Select(_ =>
            {
                var thread = new Thread(ThreadWorker)
                {
                    IsBackground = true,
                    Priority = _threadPriority,
                };
                thread.SetApartmentState(_apartmentState);
                return thread;
            })
            .ToList();

        // Each worker loops inside GetConsumingEnumerable, so it holds its thread until Dispose
        // completes adding and the queue is drained.
        _threads.ForEach(t => t.Start());
    }

    private readonly ApartmentState _apartmentState;
    private readonly ThreadPriority _threadPriority;
    private readonly List<Thread> _threads;
    private BlockingCollection<Task>? _tasks;

    private void ThreadWorker()
    {
        foreach (var task in _tasks!.GetConsumingEnumerable())
        {
            ExecuteTaskWithTiming(task, "queued");
        }
    }

    public override int MaximumConcurrencyLevel => _threads.Count;

    public void Dispose()
    {
        if (_tasks != null)
        {
            _tasks.CompleteAdding();
            foreach (var thread in _threads)
            {
                // A worker that joined itself would never return, so disposing from a pool thread
                // throws instead.
                if (thread == Thread.CurrentThread)
                {
                    throw new InvalidOperationException("Can't dispose scheduler on its own worker threads. This would cause deadlock. Make sure to dispose on a non-scheduler thread, typically the thread you created the scheduler on.");
                }
                thread.Join();
            }
            _tasks.Dispose();
            _tasks = null;
        }
    }

    protected override void QueueTask(Task task) => _tasks!.Add(task);

    protected override IEnumerable<Task> GetScheduledTasks() => _tasks!.ToArray();


    /// <summary>
    /// Returning false makes the caller queue the task, so the task never runs on a thread that
    /// differs from the workers in apartment state or priority.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
    {
        if (Thread.CurrentThread.GetApartmentState() != _apartmentState) return false;
        if (Thread.CurrentThread.Priority != _threadPriority) return false;
        return ExecuteTaskWithTiming(task, "inline");
    }

    private bool ExecuteTaskWithTiming(Task task, string contextInfo)
    {
        return TryExecuteTask(task);
    }

    protected override bool TryDequeue(Task task) => base.TryDequeue(task);
}
