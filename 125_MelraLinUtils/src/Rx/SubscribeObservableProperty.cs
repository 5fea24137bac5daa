/*
 * Mirrors an external observable as a read-only property. The constructor subscribes a
 * BehaviorSubject seeded with the initial value to the source, and Value returns the latest item.
 * Subscribers get the current value and then only changed values.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Utils.Attributes;
using JetBrains.Annotations;

namespace MelraLin.Utils.Rx {
    [ObsoleteWarning( "Replace with pure RX code and IObservable<T>" )]
    public class SubscribeObservableProperty<T> : IObservableProperty<T> {
        private readonly BehaviorSubject<T> _innerObservable;
        private readonly IDisposable        _innerSubscription;
        private          bool               _isDisposed;

        public SubscribeObservableProperty(T value, [NotNull] IObservable<T> observable) {
            _innerObservable   = new BehaviorSubject<T> ( value );
            // Errors and completion from the source also reach the subject.
            _innerSubscription = observable.Subscribe ( _innerObservable );
        }

        public T Value {
            get { return _innerObservable.Value; }
        }

        #region IObservable

        public IDisposable Subscribe(IObserver<T> observer) {
            return _innerObservable.DistinctUntilChanged().AsObservable().Subscribe( observer );
        }

        #endregion

        #region IDisposable

        public void Dispose() {
            if ( _isDisposed ) {
                return;
            }

            try {
                // The source subscription goes first, so the source stops pushing into the subject
                // before the subject is disposed.
                _innerSubscription.Dispose();
                _innerObservable.Dispose();
            } finally {
                _isDisposed = true;
            }
        }

        #endregion
    }
}
