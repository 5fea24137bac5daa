/*
 * Wraps DynamicData's keyed parallel Transform so each source item is transformed while a lock is
 * held on the object chosen by lockObjectFunc, or on the item itself.
 */
using System;
using System.Reactive.Disposables;

using DynamicData;
using DynamicData.PLinq;

namespace MelraLin.Utils.Extensions {
    public static class ObservableSourceEx {
        public static IObservable<IChangeSet<TDestination, TKey>> TransformWithLock<TDestination, TSource, TKey>(this IObservable<IChangeSet<TSource, TKey>> source, Func<TSource, TDestination> transformFactory, ParallelisationOptions parallelisationOptions, Func<TSource, object> lockObjectFunc = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (transformFactory == null)
            {
                throw new ArgumentNullException("transformFactory");
            }

            if (parallelisationOptions == null)
            {
                throw new ArgumentNullException("parallelisationOptions");
            }

            return source.Transform(transformFactory: v => {
                // When lockObjectFunc is absent or returns null the item is the lock, which
                // serialises this transform with any other code locking the same item.
                lock (lockObjectFunc?.Invoke(v) ?? v) {
                    // A source item that is an ICancelable already disposed maps to
                    // default(TDestination) and never reaches transformFactory.
                    if ((v as ICancelable)?.IsDisposed ?? false) {
                        return default(TDestination);
                    }

                    return transformFactory(v);
                }
            }, parallelisationOptions);

        }
    }
}
