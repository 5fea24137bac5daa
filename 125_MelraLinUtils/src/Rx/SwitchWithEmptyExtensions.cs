using System;
using System.Reactive.Linq;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// Gates a source by a switch observable.
    /// </summary>
    public static class SwitchWithEmptyExtensions {
        /// <summary>
        /// While the last value of <paramref name="enable"/> is true the values of
        /// <paramref name="source"/> pass (it is subscribed anew on each switch to true); while it is
        /// false nothing passes and the source is unsubscribed.
        /// </summary>
        public static IObservable<T> SwitchWithEmpty<T>(this IObservable<T> source, IObservable<bool> enable) {
            if ( source == null )
                throw new ArgumentNullException( nameof(source) );
            if ( enable == null )
                throw new ArgumentNullException( nameof(enable) );

            return enable
                .DistinctUntilChanged()
                .Select(isEnabled => isEnabled ? source : Observable.Empty<T>())
                .Switch();
        }
    }
}
