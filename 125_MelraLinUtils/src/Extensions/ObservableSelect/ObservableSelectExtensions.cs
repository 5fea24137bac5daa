using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData.Kernel;

namespace MelraLin.Utils.Extensions.ObservableSelect {
    /// <summary>
    /// Select operators over streams of optional values: a missing value stays missing, a present
    /// value goes through the selector. A selector result that is null comes back as None.
    /// </summary>
    public static class ObservableSelectExtensions {
        /// <summary>Maps each present value; None passes through as None.</summary>
        public static IObservable<Optional<TResult>> SelectOpt<T, TResult>(this IObservable<Optional<T>> source, Func<T, TResult> selector) {
            return source.Select(opt => opt.HasValue ? ToOptional(selector(opt.Value)) : Optional<TResult>.None);
        }

        /// <summary>Maps each present value to an optional result and flattens it.</summary>
        public static IObservable<Optional<TResult>> SelectOpt<T, TResult>(this IObservable<Optional<T>> source, Func<T, Optional<TResult>> selector) {
            return source.Select(opt => opt.HasValue ? selector(opt.Value) : Optional<TResult>.None);
        }

        /// <summary>
        /// Switches to the stream selected from the latest present value; while the source holds None
        /// (or the selector gives no stream) a single None is emitted.
        /// </summary>
        public static IObservable<Optional<TResult>> SelectOpt<T, TResult>(this IObservable<Optional<T>> source, Func<T, IObservable<TResult>> selector) {
            return source
                .Select(opt => {
                    var inner = opt.HasValue ? selector(opt.Value) : null;
                    return inner == null
                        ? Observable.Return(Optional<TResult>.None)
                        : inner.Select(ToOptional);
                })
                .Switch();
        }

        /// <summary>Switches to the selected stream of optional values (flattened).</summary>
        public static IObservable<Optional<TResult>> SelectOpt<T, TResult>(this IObservable<Optional<T>> source, Func<T, IObservable<Optional<TResult>>> selector) {
            return source
                .Select(opt => {
                    var inner = opt.HasValue ? selector(opt.Value) : null;
                    return inner ?? Observable.Return(Optional<TResult>.None);
                })
                .Switch();
        }

        /// <summary>Maps each present value; for None the fallback gives the value.</summary>
        public static IObservable<TResult> SelectOr<T, TResult>(this IObservable<Optional<T>> source, Func<T, TResult> selector, Func<TResult> fallback) {
            return source.Select(opt => opt.HasValue ? selector(opt.Value) : fallback());
        }

        /// <summary>Maps each present value; None becomes the fallback value.</summary>
        public static IObservable<TResult> SelectOr<T, TResult>(this IObservable<Optional<T>> source, Func<T, TResult> selector, TResult fallback) {
            return source.Select(opt => opt.HasValue ? selector(opt.Value) : fallback);
        }

        /// <summary>
        /// Select whose selector may take long: <paramref name="isBusy"/> is true while the selector
        /// runs for a value and false otherwise (starts with false).
        /// </summary>
        public static IObservable<TResult> SelectWithBusyState<T, TResult>(this IObservable<T> source, Func<T, TResult> selector, out IObservable<bool> isBusy) {
            var busy = new BehaviorSubject<bool>(false);
            isBusy = busy.DistinctUntilChanged();
            return source.Select(value => {
                busy.OnNext(true);
                try {
                    return selector(value);
                }
                finally {
                    busy.OnNext(false);
                }
            });
        }

        private static Optional<TResult> ToOptional<TResult>(TResult value) {
            return value is null ? Optional<TResult>.None : Optional.Some(value);
        }
    }
}
