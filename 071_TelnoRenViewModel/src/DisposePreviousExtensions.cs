using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel;

/// <summary>
/// Operator for streams of disposable view models where each value replaces the previous one.
/// </summary>
public static class DisposePreviousExtensions
{
    /// <summary>
    /// Passes every value on and disposes the value it replaces once the new one has been passed
    /// on. With <paramref name="disposeLast"/> the last value is also disposed when the
    /// subscription ends (completion, error or unsubscription); otherwise its owner disposes it.
    /// </summary>
    public static IObservable<T> DisposePrevious<T>(this IObservable<T> source, bool disposeLast = false)
    {
        ArgumentNullException.ThrowIfNull(source);
        return Observable.Create<T>(observer =>
        {
            var gate = new object();
            T previous = default;
            var hasPrevious = false;

            var subscription = source.Subscribe(
                value =>
                {
                    observer.OnNext(value);
                    T toDispose;
                    bool dispose;
                    lock (gate)
                    {
                        toDispose = previous;
                        dispose = hasPrevious && !ReferenceEquals(previous, value);
                        previous = value;
                        hasPrevious = true;
                    }
                    if (dispose) (toDispose as IDisposable)?.Dispose();
                },
                observer.OnError,
                observer.OnCompleted);

            return Disposable.Create(() =>
            {
                subscription.Dispose();
                if (!disposeLast) return;
                T last;
                lock (gate)
                {
                    last = previous;
                    previous = default;
                    hasPrevious = false;
                }
                (last as IDisposable)?.Dispose();
            });
        });
    }
}
