/*
 * Wraps an observable whose items must arrive synchronously during Subscribe. Each subscription
 * forwards items, errors and completion to the observer and counts the items. If none arrived by
 * the time the source's Subscribe returns, the call throws InvalidOperationException instead of
 * returning the subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// Check for NonBlockingObservableAdapter
    /// </summary>
    internal class NonBlockingObservableAdapter<T> : INonBlockingObservable<T> {
        #region Readonly & Static Fields

        private readonly IObservable<T> _source;

        #endregion

        #region  Constructors

        internal NonBlockingObservableAdapter(IObservable<T> source) {
            if ( source == null )
                throw new ArgumentNullException( "source" );

            _source = source;
        }

        #endregion

        #region Public Functions

        public IDisposable Subscribe(IObserver<T> observer) {
            if ( observer == null )
                throw new ArgumentNullException( "observer" );

            // The forwarding lambda captures this count, and it is checked right after the
            // source's Subscribe returns, so items emitted later on another thread or scheduler do
            // not count.
            var numItemsPushedOut = 0;
            var result = _source.Subscribe( item => {
                                                observer.OnNext( item );
                                                ++numItemsPushedOut;
                                            }, observer.OnError, observer.OnCompleted );

            if ( numItemsPushedOut == 0 ) throw new InvalidOperationException( "Underlying source violates the contract with NonBlockingObservableAdapter" );

            return result;
        }

        #endregion
    }
}
