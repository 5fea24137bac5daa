using System;

namespace MelraLin.Utils
{
    /// <summary>
    /// An <see cref="IDisposable"/> wrapper which holds a lock when disposing
    /// the object. If a lock object is not given, the disposable itself is used as a lock object.
    /// </summary>
    /// <typeparam name="T">Disposable type</typeparam>
    public class LockOnDispose<T> : IDisposable
        where T : IDisposable
    {
        private readonly Func<T, object> _lockFunc;
        private bool _isDisposed;

        public LockOnDispose(T @object, Func<T, object> lockFunc = default)
        {
            if (@object == null)
            {
                throw new ArgumentNullException(nameof(@object));
            }

            Object = @object;
            _lockFunc = lockFunc;
        }

        public T Object { get; }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Without a lock function, or when it returns null, the wrapped object itself is
                // the lock.
                var lockObject = _lockFunc?.Invoke(Object) ?? Object;
                lock (lockObject)
                {
                    Object.Dispose();
                }
            }
            finally
            {
                // Marked disposed even when locking or disposing throws, so a failing disposal is
                // never attempted twice.
                _isDisposed = true;
            }
        }
    }
}
