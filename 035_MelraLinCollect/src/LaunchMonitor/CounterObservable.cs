/*
 * Publishes a shared count to Rx subscribers. Increment raises the count atomically and returns a
 * handle whose disposal lowers it again, and each new value is pushed through a subject that
 * replays the latest one.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;

namespace MelraLin.Collect.LaunchMonitor;

public sealed class CounterObservable : IDisposable, IObservable<long>
{
    /// <summary>
    /// With a buffer of one, a late subscriber at once receives the current count, starting with
    /// the constructor's value.
    /// </summary>
    readonly ReplaySubject<long> _subject = new(1);
    bool                         _isDisposed;
    long                         _value;

    public CounterObservable(long value = 0)
    {
        _value = value;
        _subject.OnNext(value);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _subject.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public IDisposable Increment()
    {
        _subject.OnNext(Interlocked.Increment(ref _value));

        return Nito.Disposables.Disposable.Create(() =>
                                                  {
                                                      long value = Interlocked.Decrement(ref _value);
                                                      _subject.OnNext(value);
                                                  });
    }

    public IDisposable Subscribe(IObserver<long> observer)
    {
        return _subject.Subscribe(observer);
    }
}
