/*
 * Holds a scheduler and disposes it at most once, and only if it implements IDisposable. Instance
 * keeps returning the same scheduler even after disposal.
 */
using System;
using System.Reactive.Concurrency;

namespace TelnoRen.Utilities.Threads
{
    public sealed class DisposableSchedulerWrapper : IDisposable
    {
        IScheduler? _scheduler;
        private bool _isDisposed;

        public DisposableSchedulerWrapper(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }
        public IScheduler Instance => _scheduler!;

        public void Dispose()
        {
            try
            {
                // _isDisposed is set in the finally block, so a Dispose call that throws still
                // counts as done and is never retried.
                if (_isDisposed) return;
                (_scheduler as IDisposable)?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
