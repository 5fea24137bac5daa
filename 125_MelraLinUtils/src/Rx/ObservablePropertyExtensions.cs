using System;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// Turns an observable into an <see cref="ObservableProperty{T}"/>.
    /// </summary>
    public static class ObservablePropertyExtensions {
        /// <summary>
        /// A property that follows <paramref name="source"/>: default(T) until the source's first
        /// value, then each value it sends (completion and error are forwarded). Disposing the
        /// property ends the subscription to the source.
        /// </summary>
        public static ObservableProperty<T> ToObservableProperty<T>(this IObservable<T> source) {
            if ( source == null ) throw new ArgumentNullException( nameof(source) );
            return new SourcedObservableProperty<T>( source );
        }

        private sealed class SourcedObservableProperty<T> : ObservableProperty<T> {
            private readonly IDisposable _subscription;

            public SourcedObservableProperty(IObservable<T> source) : base( default ) {
                _subscription = source.Subscribe( OnNext, OnError, OnCompleted );
            }

            public override void Dispose() {
                // Unsubscribe first so that the source cannot push into a disposed subject.
                _subscription.Dispose();
                base.Dispose();
            }
        }
    }
}
