using System;
using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Library;

/// <summary>
/// Runs one update at a time. A request made while an update runs waits for it; further requests
/// made meanwhile replace the waiting one, so only the newest runs next and every caller whose
/// request was replaced is completed when that newest one finishes.
/// </summary>
public sealed class CoalescingUpdateQueue<T> : IDisposable
{
    private readonly Func<T, Task> _update;
    private readonly object _gate = new();
    private bool _isRunning;
    private bool _hasPending;
    private T _pending;
    private TaskCompletionSource _pendingCompletion;
    private bool _isDisposed;

    public CoalescingUpdateQueue(Func<T, Task> update)
    {
        _update = update ?? throw new ArgumentNullException(nameof(update));
    }

    /// <summary>
    /// Completes when the update for this request (or for a newer one that replaced it) has run; a
    /// request made after Dispose, or still waiting at Dispose, completes without running.
    /// </summary>
    public Task RequestAsync(T request)
    {
        lock (_gate)
        {
            if (_isDisposed)
                return Task.CompletedTask;

            if (_isRunning)
            {
                _pending = request;
                _hasPending = true;
                _pendingCompletion ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                return _pendingCompletion.Task;
            }

            _isRunning = true;
        }

        return RunAsync(request);
    }

    private async Task RunAsync(T request)
    {
        try
        {
            await _update(request);
        }
        finally
        {
            StartPending();
        }
    }

    private void StartPending()
    {
        T next;
        TaskCompletionSource completion;
        lock (_gate)
        {
            if (!_hasPending || _isDisposed)
            {
                _isRunning = false;
                return;
            }

            next = _pending;
            completion = _pendingCompletion;
            _pending = default;
            _hasPending = false;
            _pendingCompletion = null;
        }

        _ = CompleteWhenDoneAsync(RunAsync(next), completion);
    }

    private static async Task CompleteWhenDoneAsync(Task run, TaskCompletionSource completion)
    {
        try
        {
            await run;
            completion.TrySetResult();
        }
        catch (Exception e)
        {
            completion.TrySetException(e);
        }
    }

    public void Dispose()
    {
        TaskCompletionSource completion;
        lock (_gate)
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            completion = _pendingCompletion;
            _pendingCompletion = null;
            _hasPending = false;
            _pending = default;
        }

        completion?.TrySetResult();
    }
}
