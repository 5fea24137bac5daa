using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Utils
{
    /// <summary>
    /// A utility class wraps a semaphore slim object for disposable synchronization scope.
    /// </summary>
    public class SemaphoreSlimLock : IDisposable
    {
        private readonly SemaphoreSlim _sem;

        public SemaphoreSlimLock()
        {
            // Initial and maximum count of one make this a mutual-exclusion lock that can be
            // awaited.
            _sem = new SemaphoreSlim(1, 1);
        }

        public void Dispose()
        {
            _sem.Dispose();
        }

        /// <summary>
        /// Wait for the lock acquired and return an <see cref="IDisposable"/> that represents a critical scope.
        /// When disposing the object, it releases the lock on the parent object.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>A disposable object that represents the lock.</returns>
        public async Task<IDisposable> WaitAsync(CancellationToken ct = default)
        {
            // ConfigureAwait(false) resumes without the caller's context, avoiding a deadlock when
            // the caller blocks on a UI thread.
            await _sem.WaitAsync(ct).ConfigureAwait(false);
            // Each returned scope releases once; disposing it a second time does not release
            // again.
            return Disposable.Create(() => _sem.Release());
        }
    }
}
