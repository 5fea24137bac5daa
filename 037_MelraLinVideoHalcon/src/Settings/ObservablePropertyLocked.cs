/*
 * Adds a lock to an observable property. It listens to a boolean observable, and while the last
 * value was true, OnNext, OnError and OnCompleted throw InvalidOperationException instead of
 * reaching the property.
 */
using System.Reactive.Subjects;
using MelraLin.Utils.Attributes;
using MelraLin.Utils.Rx;

namespace MelraLin.Video.Halcon.Settings;

/// <summary>
/// A <see cref="ObservableProperty{T}"/> that can be locked.
/// While the lock observable reports <c>true</c>, writing to it throws.
/// </summary>
/// <typeparam name="T"></typeparam>
[ObsoleteWarning("Replace with pure RX code and IObservable<T>")]
public class ObservablePropertyLocked<T> : ObservableProperty<T>
{
    private readonly IDisposable _lockSubscription;
    private bool _isDisposed;
    private bool _isReadonly;

    public ObservablePropertyLocked(T def, IObservable<bool> readOnlyEnableObservable)
        : base(def)
    {
        // Until the lock observable emits, the property stays writable; the flag only follows
        // values it receives.
        _lockSubscription = readOnlyEnableObservable.Subscribe(v => _isReadonly = v);
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // The base is disposed in finally, even if releasing the lock subscription throws.
            _lockSubscription.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override void OnCompleted()
    {
        if (_isReadonly)
            throw new InvalidOperationException("Locked");
        
        base.OnCompleted();
    }

    public override void OnError(Exception error)
    {
        if (_isReadonly)
            throw new InvalidOperationException("Locked");

        base.OnError(error);
    }

    public override void OnNext(T value)
    {
        if (_isReadonly)
            throw new InvalidOperationException("Locked");
        
        base.OnNext(value);
    }
}
