/*
 * Runs tasks on a fixed pool of background STA threads that all drain one shared
 * BlockingCollection. The pool size is also the reported concurrency level. Dispose stops intake
 * and waits for the threads to finish what is already queued.
 */
using System.Runtime.Versioning;
using System.Collections.Concurrent;

namespace System.Threading.Tasks.Schedulers
{
    [SupportedOSPlatform("windows")]
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        private BlockingCollection<Task>? _tasks;
        private readonly List<Thread> _threads;
     
        public StaTaskScheduler(int numberOfThreads)
        {
            ArgumentOutOfRangeException.ThrowIfLessThan(numberOfThreads, 1, nameof(numberOfThreads));

            _tasks = new BlockingCollection<Task>();
            // Apartment state must be set before a thread starts, so all threads are built and
            // configured first and started only afterwards.
            _threads = [.. Enumerable.Range(0, numberOfThreads).Select(i =>
            {
                var thread = new Thread(() =>
                {
                    foreach (var t in _tasks.GetConsumingEnumerable())
                        TryExecuteTask(t);
                }) { IsBackground = true };
                
                thread.SetApartmentState(ApartmentState.STA);
                return thread;
            })];
         
            _threads.ForEach(t => t.Start());
        }
     
        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }
     
        protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();
     
        /// <summary>
        /// Inlining is allowed on any STA thread, not only this pool's; on other threads the task
        /// waits for a pool thread.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
            Thread.CurrentThread.GetApartmentState() == ApartmentState.STA && TryExecuteTask(task);

        public override int MaximumConcurrencyLevel => _threads.Count;
     
        public void Dispose()
        {
            if (_tasks is null)
                return;
                
            // CompleteAdding lets each consuming loop finish the queued tasks and exit, so Join
            // returns; setting _tasks to null makes a second Dispose a no-op.
            _tasks.CompleteAdding();
            foreach (var thread in _threads)
                thread.Join();
            _tasks.Dispose();
            _tasks = null;
        }
    }
}
