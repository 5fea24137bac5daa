using System;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// An observable that pushes its current value synchronously during Subscribe, so that
    /// <c>Latest()</c> can read it without waiting.
    /// </summary>
    public interface INonBlockingObservable<out T> : IObservable<T> {
    }
}
