using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Utilities;

/// <summary>
/// Runs every task queued to it, one after the other, on a single dedicated background thread with
/// the given name and apartment state. Dispose lets the queued tasks finish and ends the thread.
/// </summary>
public sealed class SingleThreadTaskScheduler : TaskScheduler, IDisposable
{
    private readonly BlockingCollection<Task> _tasks = new();
    private readonly Thread _thread;

    public SingleThreadTaskScheduler(string name, ApartmentState apartmentState)
    {
        _thread = new Thread(Run)
        {
            Name = name,
            IsBackground = true
        };
        if (OperatingSystem.IsWindows())
            _thread.SetApartmentState(apartmentState);
        _thread.Start();
    }

    public override int MaximumConcurrencyLevel => 1;

    private void Run()
    {
        foreach (var task in _tasks.GetConsumingEnumerable())
            TryExecuteTask(task);
    }

    protected override void QueueTask(Task task) => _tasks.Add(task);

    /// <summary>
    /// Inline execution is only allowed on the scheduler's own thread, so tasks never run elsewhere.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
    {
        return Thread.CurrentThread == _thread && TryExecuteTask(task);
    }

    protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();

    public void Dispose()
    {
        if (_tasks.IsAddingCompleted)
            return;
        _tasks.CompleteAdding();
        if (Thread.CurrentThread != _thread)
            _thread.Join();
        _tasks.Dispose();
    }
}
