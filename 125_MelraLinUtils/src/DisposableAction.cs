/*
 * Runs a given action on dispose, at most once, under a private lock.
 */
using System;

namespace MelraLin.Utils
{
    public class DisposableAction : IDisposable
    {
        private readonly Action _action;
        private bool _disposed;
        private readonly object _syncRoot = new object();
        public DisposableAction(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }
        public void Dispose()
        {
            lock (this._syncRoot)
            {
                if (!this._disposed)
                {
                    this._action();
                }
                // Set after the call, so if the action throws, a later Dispose runs it again.
                this._disposed = true;
            }
        }
    }
}
