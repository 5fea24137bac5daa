using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace MelraLin.Utils
{
    /// <summary>
    /// Synchronous lock.
    /// </summary>
    public sealed class TypedLock<T> : IDisposable
    {
        /// <summary>
        /// Taken in the constructor and released in Dispose, so Resource should only be used
        /// between the two.
        /// </summary>
        readonly Lock _lock;
        

        /// <summary>
        /// Acquires a lock based on a <paramref name="syncRoot"/> and allows access to the <paramref name="resource"/> in a threadsafe fashion.
        /// </summary>
        public TypedLock(object syncRoot, T resource)
        {
            Resource = resource;
            _lock = new Lock(syncRoot);
        }
        public void Dispose()
        {
            _lock.Dispose();
        }
        public T Resource { get; }
    }
}
