using System;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;

namespace MelraLin.Utils.Extensions.ObservableSwitch {
    /// <summary>
    /// Switch over a stream of optional streams: follows the latest present stream; while the source
    /// holds None a single None is emitted.
    /// </summary>
    public static class ObservableSwitchExtensions {
        public static IObservable<Optional<T>> SwitchOpt<T>(this IObservable<Optional<IObservable<T>>> source) {
            return source
                .Select(opt => opt.HasValue && opt.Value != null
                    ? opt.Value.Select(v => v is null ? Optional<T>.None : Optional.Some(v))
                    : Observable.Return(Optional<T>.None))
                .Switch();
        }

        public static IObservable<Optional<T>> SwitchOpt<T>(this IObservable<Optional<INonBlockingObservable<T>>> source) {
            return source.Select(opt => opt.HasValue ? Optional.Some<IObservable<T>>(opt.Value) : Optional<IObservable<T>>.None).SwitchOpt();
        }
    }
}
