/*
 * Wraps a plain Subject with a lock. A boolean observable sets a read-only flag, and while it is
 * true, OnNext, OnError and OnCompleted throw InvalidOperationException. Unlike the locked
 * property, it holds no current value, so subscribers see only values pushed after they subscribe.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace MelraLin.Video.Halcon.Settings;

/// <summary>
/// A <see cref="Subject{T}"/> that can be locked.
/// While the lock observable reports <c>true</c>, writing to it throws.
/// </summary>
/// <typeparam name="T"></typeparam>
public class SubjectLock<T> : ISubject<T>, IDisposable
{
    private readonly IDisposable _lockSubscription;
    private readonly Subject<T> _innerObservable = new();
    private bool _isDisposed;
    private bool _isReadonly;

    public SubjectLock(IObservable<bool> readOnlyEnableObservable)
    {
        // The flag stays false until the lock observable emits.
        _lockSubscription = readOnlyEnableObservable.Subscribe(v => _isReadonly = v);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _innerObservable.Dispose();
            _lockSubscription.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void OnCompleted()
    {
        if (_isReadonly)
            throw new InvalidOperationException($"Locked");
        
        _innerObservable.OnCompleted();
    }

    public void OnError(Exception error)
    {
        if (_isReadonly)
            throw new InvalidOperationException($"Locked");

        _innerObservable.OnError(error);
    }

    public void OnNext(T value)
    {
        if (_isReadonly)
            throw new InvalidOperationException($"Locked");
        
        _innerObservable.OnNext(value);
    }

    public virtual IDisposable Subscribe(IObserver<T> observer)
        => _innerObservable.DistinctUntilChanged().AsObservable().Subscribe(observer);
}
