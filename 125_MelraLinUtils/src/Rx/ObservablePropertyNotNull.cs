/*
 * Keeps a current value in a BehaviorSubject like ObservableProperty does, but its OnNext rejects
 * null with ArgumentNullException. Subscribers receive the current value on subscription and
 * afterwards only values that differ from the one before. A flag makes the subject be disposed
 * once.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Utils.Attributes;
using JetBrains.Annotations;

namespace MelraLin.Utils.Rx {
    //
    // This class is similar to ObservableProperty in terms of distinguishing changes. However, it guards against null values
    // being passed.
    //
    [ObsoleteWarning( "Replace with pure RX code and IObservable<T>" )]
    public class ObservablePropertyNotNull<T> : IObservablePropertyNotNull<T> {
        private readonly BehaviorSubject<T> _innerObservable;
        private          bool               _isDisposed;

        public ObservablePropertyNotNull([NotNull] T def) {
            _innerObservable = new BehaviorSubject<T>( def );
        }

        public T Value {
            get { return _innerObservable.Value; }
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

        #region IObserver

        public void OnCompleted() {
            _innerObservable.OnCompleted();
        }

        public void OnError(Exception error) {
            _innerObservable.OnError( error );
        }

        /// <summary>
        /// The null check runs before the subject sees the value, so a rejected null leaves the
        /// current value and subscribers untouched.
        /// </summary>
        public void OnNext(T value) {
            if ( value == null )
                throw new ArgumentNullException( "value" );

            _innerObservable.OnNext( value );
        }

        #endregion

        #region IObservable

        public IDisposable Subscribe(IObserver<T> observer) {
            // Each subscriber gets its own DistinctUntilChanged, and AsObservable hides the
            // subject so subscribers cannot cast it back and push values.
            return _innerObservable.DistinctUntilChanged().AsObservable().Subscribe( observer );
        }

        #endregion
    }
}
