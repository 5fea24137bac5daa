using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace MelraLin.Utils
{
    /// <summary>
    /// A value with the disposables that end its use. Disposing disposes those, in the order
    /// given, once; the value itself is not disposed (add it to the disposables if it must be).
    /// </summary>
    public sealed class ValuedCompositeDisposable<T> : IValuedDisposable<T>, ICancelable
    {
        private readonly CompositeDisposable _disposables;

        public ValuedCompositeDisposable(T value, params IDisposable[] disposables)
            : this(value, (IEnumerable<IDisposable>)disposables)
        {
        }

        public ValuedCompositeDisposable(T value, IEnumerable<IDisposable> disposables)
        {
            if (disposables == null) throw new ArgumentNullException(nameof(disposables));
            Value = value;
            _disposables = new CompositeDisposable(disposables);
        }

        public T Value { get; }

        public bool IsDisposed => _disposables.IsDisposed;

        public void Dispose() => _disposables.Dispose();
    }
}
