/*
 * Runs each task synchronously on the thread that queues it, so nothing is ever held waiting;
 * GetScheduledTasks is always empty and concurrency is reported as one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace System.Threading.Tasks.Schedulers
{
    public sealed class CurrentThreadTaskScheduler : TaskScheduler
    {
        protected override void QueueTask(Task task)
        {
            TryExecuteTask(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Enumerable.Empty<Task>();
        }

        public override int MaximumConcurrencyLevel => 1;
    }
}
