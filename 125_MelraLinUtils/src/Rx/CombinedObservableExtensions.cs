using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// Combines a changing collection of observables into one value.
    /// </summary>
    public static class CombinedObservableExtensions {
        /// <summary>
        /// For each collection the source sends, combines the latest values of its observables
        /// (once each has sent one) through <paramref name="selector"/>; an empty collection gives
        /// selector of no values at once. A new collection replaces the previous one.
        /// </summary>
        public static IObservable<TResult> SelectCombinedOnObservable<T, TResult>(
            this IObservable<IReadOnlyCollection<IObservable<T>>> source, Func<IList<T>, TResult> selector) {
            if ( source == null ) throw new ArgumentNullException( nameof(source) );
            if ( selector == null ) throw new ArgumentNullException( nameof(selector) );

            return source
                .Select( observables => observables.Count == 0
                    ? Observable.Return( selector( Array.Empty<T>() ) )
                    : observables.CombineLatest().Select( selector ) )
                .Switch();
        }
    }
}
