using System;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// An observable property that can also be set; pushing null through OnNext is refused.
    /// </summary>
    public interface IObservablePropertyNotNull<T> : IObservable<T>, IObserver<T>, IDisposable {
        T Value { get; set; }
    }
}
