/*
 * Observer that delivers only the latest value of a source after a delay: the first value after an
 * idle period schedules a delayed callback, later values overwrite the stored one until it runs,
 * and the callback forwards just the newest. _gate guards the pending flag and value shared
 * between the source and the scheduled work, while _cancelable holds the single outstanding
 * scheduled action.
 */
using System;

using System.Reactive.Disposables;

using System.Reactive.Concurrency;

namespace MelraLin.Utils.Extensions
{
    internal class ObserveLatestOnImplementation<T> : IObserver<T>
    {
        readonly IObserver<T> _observer;
        readonly TimeSpan _delay;
        readonly IScheduler _scheduler;

        bool _hasEvent;
        T _evt;
        readonly object _gate = new Object();
        readonly SerialDisposable _cancelable = new SerialDisposable();

        public ObserveLatestOnImplementation(IScheduler scheduler, TimeSpan delay, IObserver<T> observer)
        {
            _scheduler = scheduler;
            _delay = delay;
            _observer = observer;
        }

        /// <summary>
        /// Disposing the result ends the source subscription and cancels any scheduled delivery
        /// that has not yet run.
        /// </summary>
        public IDisposable SubscribeFrom(IObservable<T> source)
        {
            var subscription = source.Subscribe(this);
            return new CompositeDisposable(subscription, _cancelable);
        }

        public void OnNext(T obj)
        {
            bool post;
            lock (_gate)
            {
                post = !_hasEvent;
                _hasEvent = true;
                _evt = obj;
            }

            // Only the first value of a burst schedules work, so values 1, 2 and 3 arriving within
            // the delay produce one OnNext(3).
            if (post)
                _cancelable.Disposable = _scheduler.Schedule(_delay, () =>
                {
                    T x1;
                    bool post1;
                    lock (_gate)
                    {
                        x1 = _evt;
                        post1 = _hasEvent;
                        _hasEvent = false;
                    }
                    if (post1)
                        _observer.OnNext(x1);
                });
        }

        public void OnError(Exception error)
        {
            lock (_gate)
                _hasEvent = false;

            // Assigning to the SerialDisposable cancels a pending delayed delivery, and the
            // cleared flag drops its value, so the error goes out alone and without delay.
            _cancelable.Disposable = _scheduler.Schedule(() => _observer.OnError(error));
        }

        public void OnCompleted()
        {
            // Replaces any pending delayed delivery and instead flushes the stored value without
            // delay before completing.
            _cancelable.Disposable = _scheduler.Schedule(() =>
            {
                T x;
                bool hasEvent;
                lock (_gate)
                {
                    x = _evt;
                    hasEvent = _hasEvent;
                    _hasEvent = false;
                }
                if (hasEvent)
                    _observer.OnNext(x);
                _observer.OnCompleted();
            });
        }
    }
}
