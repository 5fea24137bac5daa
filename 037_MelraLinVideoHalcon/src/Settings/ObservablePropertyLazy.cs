/*
 * An observable property whose value comes from a function that is called at most once between
 * invalidations. Reading Value or subscribing evaluates the function if needed and pushes the
 * result into a BehaviorSubject that holds the current value.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Utils.Attributes;
using MelraLin.Utils.Rx;

namespace MelraLin.Video.Halcon.Settings;

/// <summary>
/// An observable property whose value is computed lazily by a function.
/// The value is computed again after <see cref="Invalidate"/> on the next read or subscription.
/// </summary>
/// <typeparam name="T"></typeparam>
[ObsoleteWarning("Replace with pure RX code and IObservable<T>")]
public sealed class ObservablePropertyLazy<T> : IObservableProperty<T>
{
    private readonly BehaviorSubject<T?> _innerObservable;
    private readonly Func<T> _valueFunc;
    private bool _isDisposed;
    private Lazy<T> _valueLazy;

    public ObservablePropertyLazy(Func<T> valueFunc)
    {
        _valueFunc = valueFunc ?? throw new ArgumentNullException(nameof(valueFunc));
        _innerObservable = new BehaviorSubject<T?>(default);
        _valueLazy = new Lazy<T>(_valueFunc);
    }
    
    public T Value
    {
        get
        {
            Poll();
            return _innerObservable.Value!;
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _innerObservable.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void Invalidate(bool pollNewValue = false)
    {
        // Swapping the Lazy makes the next read or subscription call the function again. With
        // pollNewValue it is called now and subscribers are notified.
        _valueLazy = new(_valueFunc);
        if (pollNewValue)
            Poll();
    }

    public IDisposable Subscribe(IObserver<T?> observer)
    {
        Poll();
        // Polls first, so a new subscriber gets the computed value. DistinctUntilChanged hides a
        // recomputed value equal to the last one.
        return _innerObservable.DistinctUntilChanged().AsObservable().Subscribe(observer);
    }

    private void Poll()
    {
        // Only a Lazy not yet evaluated is pushed, so repeated reads call the function once per
        // invalidation.
        if (_valueLazy.IsValueCreated == false)
        {
            _innerObservable.OnNext(_valueLazy.Value);
        }
    }
}
