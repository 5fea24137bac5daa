using System;
using System.Threading;

namespace MelraLin.Utils
{
    /// <summary>
    /// Enter a critical section scope and exit the section when this object is disposed.
    /// </summary>
    public sealed class Lock : IDisposable
    {
        private readonly object _syncObject;
        private bool _isDisposed;

        /// <summary>
        /// Construct the object and enter the critical section until the object gets disposed.
        /// </summary>
        /// <param name="syncRoot">The object to acquire the lock on.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="syncRoot"/> is null.</exception>
        public Lock(object syncRoot)
        {
            // The null check comes before Monitor.Enter, so a failed construction never holds a
            // lock.
            _syncObject = syncRoot ?? throw new ArgumentNullException(nameof(syncRoot));

            // Monitor is reentrant, so the same thread may take nested Lock scopes on one object;
            // each needs its own Dispose.
            Monitor.Enter(syncRoot);
        }

        /// <summary>
        /// Enter a critical section until the object gets disposed.
        /// </summary>
        /// <param name="syncRoot">The object to acquire the lock on.</param>
        public static Lock Take(object syncRoot) => new Lock(syncRoot);

        /// <summary>
        /// Exit a critical section.
        /// </summary>
        /// <remarks>
        /// Always call within a using block or be sure to call <see cref="Dispose"/> explicitly,
        /// otherwise the critical section would be inaccessible forever.
        /// </remarks>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Monitor.Exit throws if called from a thread that does not own the lock; the flag is
            // set only after a successful exit, so a failed exit can be retried.
            Monitor.Exit(_syncObject);
            _isDisposed = true;
        }
    }
}
