/*
 * Holds a current value in a BehaviorSubject and republishes it. Writes through Value or OnNext
 * push the new value. Each subscriber first receives the current value and afterwards only values
 * that differ from the one before, and Dispose tears the subject down once.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace MelraLin.Utils.Rx {
    //
    // ObservableProperty allows for subscribing to changes in an object property
    //

    /// <summary>
    /// Provides a way to get distinct change events expressed as subscriptions/unsubscriptions.
    /// Exposed as IObservableProperty.
    /// </summary>
    public class ObservableProperty<T> : IObservableProperty<T> {
        private readonly BehaviorSubject<T> _innerObservable;
        private          bool               _isDisposed;

        public ObservableProperty(T def) {
            _innerObservable = new BehaviorSubject<T>( def );
        }

        public virtual T Value {
            get { return _innerObservable.Value; }
            // An equal value still enters the subject but is filtered out per subscriber: with
            // current value 5, writing 5, 5, 7 gives a subscriber 5 once and then 7.
            set { _innerObservable.OnNext( value ); }
        }

        #region IDisposable

        public virtual void Dispose() {
            if ( _isDisposed ) {
                return;
            }

            try {
                _innerObservable.Dispose();
            } finally {
                _isDisposed = true;
            }
        }

        #endregion

        #region IObserver members

        public virtual void OnCompleted() {
            _innerObservable.OnCompleted();
        }

        public virtual void OnError(Exception error) {
            _innerObservable.OnError( error );
        }

        public virtual void OnNext(T value) {
            _innerObservable.OnNext( value );
        }

        #endregion

        #region IObservable members

        public virtual IDisposable Subscribe(IObserver<T> observer) {
            return _innerObservable.DistinctUntilChanged().AsObservable().Subscribe( observer );
        }

        #endregion
    }
}
