using System;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// A value that can be read at any time and observed for its distinct changes; subscribers get
    /// the current value first.
    /// </summary>
    public interface IObservableProperty<out T> : IObservable<T>, IDisposable {
        T Value { get; }
    }
}
