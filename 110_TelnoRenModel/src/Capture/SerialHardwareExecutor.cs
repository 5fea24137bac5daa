using System.Reactive.Concurrency;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Runs device calls one at a time, in the order they are issued.
///
/// Two concurrent GetAsync calls on the Mevo's serial port trample each other's response, so every
/// trigger read and arm query must go through one instance, shared by the launch monitor detection
/// model and the Mevo device itself. Two instances do not serialize against each other even if
/// each is serial on its own.
/// </summary>
public sealed class SerialHardwareExecutor
{
    private readonly IScheduler _scheduler;
    private readonly object _gate = new();
    /// <summary>
    /// Pending calls in issue order; only Drain dequeues them.
    /// </summary>
    private readonly Queue<Action> _pending = new();

    /// <summary>Whether a pass is scheduled or running. A new call joins it rather than starting another.</summary>
    private bool _draining;

    /// <summary>Whether a pass is actually running.</summary>
    private bool _drainRunning;

    /// <summary>Whether passes run on the caller's thread instead of being handed to the scheduler.</summary>
    private bool _closed;

    public SerialHardwareExecutor(IScheduler scheduler)
    {
        _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
    }

    /// <summary>Calls run in place for tests that need them synchronous.</summary>
    public static SerialHardwareExecutor Inline()
    {
        var executor = new SerialHardwareExecutor(ImmediateScheduler.Instance);
        // Closing with an empty queue makes every later call run directly on the caller's thread.
        executor.Close();
        return executor;
    }

    public Task Run(Action call)
    {
        ArgumentNullException.ThrowIfNull(call);
        // Adapts a void call to the generic path; the dummy result is discarded by the returned
        // Task.
        return Run(() =>
        {
            call();
            return true;
        });
    }

    public Task<T> Run<T>(Func<T> call)
    {
        ArgumentNullException.ThrowIfNull(call);

        // The task completes with the call's result or its exception, so a failing call never
        // stops later ones.
        var completion = new TaskCompletionSource<T>();

        void Ack()
        {
            T result;
            try
            {
                result = call();
            }
            catch (Exception e)
            {
                completion.SetException(e);
                return;
            }

            completion.SetResult(result);
        }

        // A closed executor with nothing queued and no pass under way runs the call directly.
        // Inline() relies on this.
        var inline = false;
        var started = false;
        var drainElsewhere = false;

        lock (_gate)
        {
            // A direct run is only allowed when nothing is queued or draining, otherwise it would
            // overtake earlier calls.
            if (_closed && !_draining && _pending.Count == 0)
            {
                inline = true;
            }
            else
            {
                _pending.Enqueue(Ack);

                // Only the first call since the last pass ended starts a new one; later calls are
                // picked up by the pass already under way.
                if (!_draining)
                {
                    _draining = true;

                    // A closed executor drains on the caller's thread; an open one hands the pass
                    // to the scheduler.
                    started = _closed;
                    drainElsewhere = !_closed;
                }
            }
        }

        if (inline)
        {
            Ack();
            return completion.Task;
        }

        if (started)
        {
            // A closed executor drains synchronously, so the returned task is already complete
            // when this call was the one that started the pass.
            Drain();
            return completion.Task;
        }

        if (drainElsewhere)
        {
            // Scheduled outside the lock so an immediate scheduler cannot reenter Drain while the
            // gate is held.
            _scheduler.Schedule(Drain);
        }

        return completion.Task;
    }

    public void Close()
    {
        lock (_gate)
        {
            _closed = true;
            // With calls still queued, closing drains them on this thread so none are left waiting
            // on the scheduler.
            if (_pending.Count == 0) return;
        }

        Drain();
    }

    /// <summary>
    /// The dispatch pass. It is the only thing that ever takes the next call: a call waits for
    /// every earlier one, so nothing can interleave on the serial port.
    /// </summary>
    private void Drain()
    {
        lock (_gate)
        {
            // Another pass started between this one being scheduled and running: leave it to
            // finish rather than run two at once.
            if (_drainRunning) return;

            // Both flags stay set for the whole pass; they are cleared together under the lock
            // only when the queue is found empty, so a new call either joins this pass or starts
            // the next.
            _drainRunning = true;
            _draining = true;
        }

        while (true)
        {
            Action ack;
            lock (_gate)
            {
                if (_pending.Count == 0)
                {
                    _drainRunning = false;
                    _draining = false;
                    break;
                }

                ack = _pending.Dequeue();
            }

            // Called outside the lock so a call may issue further Run calls without deadlocking;
            // those are queued behind it.
            ack();
        }
    }
}
