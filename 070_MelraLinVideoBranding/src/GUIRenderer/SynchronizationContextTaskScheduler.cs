using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Video.Branding.GUIRenderer;

/// <summary>
/// Runs every task by posting it to one synchronization context (for a WPF element, its dispatcher), so
/// tasks started through a TaskFactory over this scheduler run on the element's thread, one after another.
/// </summary>
public sealed class SynchronizationContextTaskScheduler : TaskScheduler
{
    private readonly SynchronizationContext _context;

    public SynchronizationContextTaskScheduler(SynchronizationContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// One task at a time: the context's thread runs them.
    /// </summary>
    public override int MaximumConcurrencyLevel => 1;

    protected override void QueueTask(Task task)
    {
        _context.Post(_ => TryExecuteTask(task), null);
    }

    /// <summary>
    /// Inline only when already on the context's own thread.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
    {
        return SynchronizationContext.Current == _context && TryExecuteTask(task);
    }

    /// <summary>
    /// Posted tasks are held by the context, not by this scheduler.
    /// </summary>
    protected override IEnumerable<Task> GetScheduledTasks() => [];
}
