using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

using DynamicData;

namespace MelraLin.Utils.Extensions {
    public static class ObservableListEx {
        /// <summary>
        ///     Disposes each item once the item has been removed from the stream (i.e. Full disposal). There is a synchronous
        ///     and async version available
        /// </summary>
        /// <typeparam name="T">The type of item contained in the changeset</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="lockObjectFunc">Function for obtaining the object to lock for the disposal</param>
        /// <returns>
        ///     A IChangeSet<T> <typeparam name="T" />
        /// </returns>
        public static IObservable<IChangeSet<T>> DisposeManyWithLock<T>(this IObservable<IChangeSet<T>> source, Func<T, object> lockObjectFunc = null)
            where T : IDisposable {
            // Disposal takes the same lock as the transforms below, when the same lockObjectFunc
            // is given, so an item is never disposed while one of them is running for it.
            return source.OnItemRemoved(v => {
                // Without lockObjectFunc, the item itself is the lock object.
                lock (lockObjectFunc?.Invoke(v) ?? v) {
                    v.Dispose();
                }
            });
        }

        /// <summary>
        ///     Transforms the items emitted from the source observable to many items, whilst maintaining a cache of the
        ///     items.
        ///     Items are are aggregated into a single list and emmitted as change sets.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TDestination">The type of the destination.</typeparam>
        /// <param name="source">The source observable change set.</param>
        /// <param name="manyselector">The selector to select items from each of the items</param>
        /// <param name="equalityComparer">Each destination item has to be comparable to determine whether it is a distict item.</param>
        /// <param name="lockObjectFunc">Function for obtaining the object to lock for the transform</param>
        /// <returns>An observable of IChangeSet</returns>
        public static IObservable<IChangeSet<TDestination>> TransformManyWithLock<TDestination, TSource>(
            this IObservable<IChangeSet<TSource>> source,
            Func<TSource, IEnumerable<TDestination>> manyselector,
            IEqualityComparer<TDestination> equalityComparer = null,
            Func<TSource, object> lockObjectFunc = null
        ) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }

            if (manyselector == null) {
                throw new ArgumentNullException("manyselector");
            }

            // The item lock is held while manyselector runs, so it cannot interleave with a
            // disposal done under the same lock.
            return source.TransformMany(manySelector: v => {
                lock (lockObjectFunc?.Invoke(v) ?? v) {
                    // An item that is an ICancelable and already disposed yields no items instead
                    // of being passed to manyselector.
                    if ((v as ICancelable)?.IsDisposed ?? false) {
                        return Array.Empty<TDestination>();
                    }

                    return manyselector(v);
                }
            }, equalityComparer: equalityComparer);
        }

        /// <summary>
        ///     Transforms each item from the source observable using the supplied transform function.
        ///     Items are transformed into a readonly list of new items.
        ///     Use transform for readonly sources and TransformControlled for mutable sources.
        /// </summary>
        /// <typeparam name="TDestination">The type of the destination.</typeparam>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="transformFactory">The transform factory.</param>
        /// <param name="transformOnRefresh">Reevaluate the transform if the item signals a reevaluate</param>
        /// <param name="lockObjectFunc">Function for obtaining the object to lock for the transform</param>
        /// <returns></returns>
        public static IObservable<IChangeSet<TDestination>> TransformWithLock<TSource, TDestination>(
            this IObservable<IChangeSet<TSource>> source,
            Func<TSource, TDestination> transformFactory, 
            bool transformOnRefresh = false,
            Func<TSource, object> lockObjectFunc = null
        ) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }

            if (transformFactory == null) {
                throw new ArgumentNullException("transformFactory");
            }

            // previous and idx are ignored; each item is transformed on its own under its lock.
            return source.Transform<TSource, TDestination>(transformFactory: (v, previous, idx) => {
                lock (lockObjectFunc?.Invoke(v) ?? v) {
                    // An item already disposed through ICancelable maps to default(TDestination),
                    // so the downstream list can contain null or default entries.
                    if ((v as ICancelable)?.IsDisposed ?? false) {
                        return default(TDestination);
                    }

                    return transformFactory(v);
                }
            }, transformOnRefresh);
        }
    }
}
