/*
 * Maps DynamicData change-set streams whose items are Ref wrappers through DynamicData's
 * Transform. Each overload calls Share or TryShare on every item it maps. The Transform overloads
 * then hand that result, or its Value, to a caller's factory, and they differ in whether the
 * shared handle is disposed once the factory returns or left in place.
 */
using System;
using DynamicData;
using DynamicData.Kernel;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Utilities
{
    public static class ObservableChangeSetExtensions
    {
        public static IObservable<IChangeSet<TDestination, TKey>> TransformShare<TDestination, TSource, TKey>(
            this IObservable<IChangeSet<Ref<TSource>, TKey>> o,
            Func<Ref<TSource>, TDestination> transformFactory) where TSource : class, IDisposable =>
            o.Transform(v =>
            {
                // The shared handle is disposed as soon as the factory returns, so the factory
                // should not keep the Ref it receives.
                using var shared = v.Share();
                return transformFactory(shared);
            });

        public static IObservable<IChangeSet<TDestination>> TransformShare<TSource, TDestination>(
            this IObservable<IChangeSet<Ref<TSource>>> o,
            Func<Ref<TSource>, TDestination> transformFactory) where TSource : class, IDisposable =>
            o.Transform(v =>
            {
                // Unlike the keyed overload, the shared Ref is not disposed here and stays with
                // whatever the factory does with it.
                var revoked = v.Share();
                return transformFactory(revoked);
            });

        public static IObservable<IChangeSet<Optional<TDestination>>> TransformTryShare<TSource, TDestination>(
            this IObservable<IChangeSet<Ref<TSource>>> o,
            Func<Ref<TSource>, Optional<TDestination>> transformFactory) where TSource : class, IDisposable =>
            o.Transform(v =>
            {
                var rev = v.TryShare();
                // When TryShare yields no value, the factory is skipped and the item becomes None,
                // so each source item still maps to one entry.
                return rev.HasValue ? transformFactory(rev.Value) : Optional<TDestination>.None;
            });


        public static IObservable<IChangeSet<TDestination, TKey>> TransformRef<TDestination, TSource, TKey>(
            this IObservable<IChangeSet<Ref<TSource>, TKey>> o,
            Func<TSource, TDestination> transformFactory) where TSource : class, IDisposable =>
            o.Transform(v =>
            {
                // Only the unwrapped Value reaches the factory, and the shared handle is disposed
                // right after the call returns.
                using var shared = v.Share();
                return transformFactory(shared.Value);
            });

        public static IObservable<IChangeSet<TDestination>> TransformRef<TSource, TDestination>(
            this IObservable<IChangeSet<Ref<TSource>>> o,
            Func<TSource, TDestination> transformFactory) where TSource : class, IDisposable =>
            o.Transform(v =>
            {
                using var shared = v.Share();
                return transformFactory(shared.Value);
            });



        /// <summary>
        /// Emits a newly shared Ref for each item without disposing it, so downstream consumers are
        /// left holding those handles.
        /// </summary>
        public static IObservable<IChangeSet<Ref<T>>> Share<T>(
            this IObservable<IChangeSet<Ref<T>>> o) where T : class, IDisposable =>
            o.Transform(v => v.Share());

        public static IObservable<IChangeSet<Ref<T>, TKey>> Share<T, TKey>(
            this IObservable<IChangeSet<Ref<T>, TKey>> o) where T : class, IDisposable =>
            o.Transform(v => v.Share());
    }


}
