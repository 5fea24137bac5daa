using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using MelraLin.Logging;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities;

/// <summary>
/// Observable Stream
/// </summary>
public static class ObservableListEx
{
    /// <summary>
    /// Applies dynamic filters based on an ObservableBoolean on each object in the collection.
    /// </summary>
    /// <typeparam name="TObject">The list collection type</typeparam>
    /// <param name="source">The source for filtering</param>
    /// <param name="objectFilterObservable">function that returns whether or not an entity is shown.</param>
    /// <param name="propertyChangedThrottle">The property changed throttle. The item will be refreshed after this throttle if using IObservable of TimeSpan</param>
    /// <param name="scheduler">The scheduler, pass null, otherwise pass Scheduler.CurrentThread for performance</param>
    /// <exception cref="ArgumentNullException"><paramref name="source" /> is <see langword="null" />.</exception>
    /// <returns>A changeset of observablecollection</returns>
    public static IObservable<IChangeSet<TObject>> FilterOnObservableCopy<TObject>(
        this IObservable<IChangeSet<TObject>> source,
        Func<TObject, IObservable<bool>> objectFilterObservable,
        TimeSpan? propertyChangedThrottle = null,
        IScheduler? scheduler = null)
    {
        // Only the source is checked here; the filter factory, throttle and scheduler are passed
        // to FilterOnObservableCopy unchecked, and nothing runs until the returned observable is
        // subscribed.
        ArgumentNullException.ThrowIfNull(source);
        // Run builds the pipeline, so each subscription to the result gets its own filter state
        // and per-item subscriptions.
        return new FilterOnObservableCopy<TObject>(source, objectFilterObservable, propertyChangedThrottle, scheduler).Run();
    }

    #region Asynchronous Subscribers

    /// <summary>
    /// Transforms asynchronously using the specified transform factory.
    /// When some change occurs the subsequent change will be blocked until all of the transforms are done.
    /// The transformed item that results from the transformFactory function will be placed back in to the IObservableCollection in the correct. 
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TDestination">The type of the destination.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="transformFactory">The transform factory.</param>
    /// <param name="transformOnRefresh">Whether to reapply the transform when an item is refreshed.</param>
    /// <returns>An observable changeset of T with sorted items</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source" /> is <see langword="null" />.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="transformFactory" /> is <see langword="null" />.</exception>
    public static IObservable<IChangeSet<TDestination>> TransformAsyncCopy<TSource, TDestination>(
        this IObservable<IChangeSet<TSource>> source,
        Func<TSource, Task<TDestination>> transformFactory,
        bool transformOnRefresh = false)
    {
        // Both arguments are checked here, before the lambda captures transformFactory, so a null
        // fails at the call site rather than when the first change arrives.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(transformFactory);
        // This overload ignores the previous transformed value and the index, adapting to the
        // three-argument form that does the work.
        return source.TransformAsyncCopy<TSource, TDestination>((t, _, _) => transformFactory(t), transformOnRefresh);
    }

    /// <summary>
    /// Transforms asynchronously using the specified transform factory.
    /// When some change occurs the subsequent change will be blocked until all of the transforms are done.
    /// The transformed item that results from the transformFactory function will be placed back in to the IObservableCollection in the correct. 
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TDestination">The type of the destination.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="transformFactory">The transform factory.</param>
    /// <param name="transformOnRefresh">Whether to reapply the transform when an item is refreshed.</param>
    /// <returns>An observable changeset of T with sorted items</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source" /> is <see langword="null" />.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="transformFactory" /> is <see langword="null" />.</exception>
    public static IObservable<IChangeSet<TDestination>> TransformAsyncCopy<TSource, TDestination>(
        this IObservable<IChangeSet<TSource>> source,
        Func<TSource, int, Task<TDestination>> transformFactory,
        bool transformOnRefresh = false)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(transformFactory);
        // Only the index is forwarded; the previous transformed value is discarded so the factory
        // always builds from the source item alone.
        return source.TransformAsyncCopy<TSource, TDestination>((t, _, i) => transformFactory(t, i), transformOnRefresh);
    }


    /// <summary>
    /// Transforms asynchronously using the specified transform factory.
    /// When some change occurs the subsequent change will be blocked until all of the transforms are done.
    /// The transformed item that results from the transformFactory function will be placed back in to the IObservableCollection in the correct. 
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TDestination">The type of the destination.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="transformFactory">The transform factory.</param>
    /// <param name="transformOnRefresh">Whether to reapply the transform when an item is refreshed.</param>
    /// <returns>An observable changeset of T with sorted items</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source" /> is <see langword="null" />.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="transformFactory" /> is <see langword="null" />.</exception>
    public static IObservable<IChangeSet<TDestination>> TransformAsyncCopy<TSource, TDestination>(
        this IObservable<IChangeSet<TSource>> source,
        Func<TSource, Optional<TDestination>, Task<TDestination>> transformFactory, bool transformOnRefresh = false)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(transformFactory);
        // Only the previous transformed value is forwarded, so the factory can reuse or update it
        // on refresh; the index is dropped.
        return source.TransformAsyncCopy<TSource, TDestination>((t, d, _) => transformFactory(t, d), transformOnRefresh);
    }

    /// <summary>
    /// Transforms asynchronously using the specified transform factory.
    /// When some change occurs the subsequent change will be blocked until all of the transforms are done.
    /// The transformed item that results from the transformFactory function will be placed back in to the IObservableCollection in the correct. 
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TDestination">The type of the destination.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="transformFactory">The transform factory.</param>
    /// <param name="transformOnRefresh">Whether to reapply the transform when an item is refreshed.</param>
    /// <returns>An observable changeset of T with sorted items</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source" /> is <see langword="null" />.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="transformFactory" /> is <see langword="null" />.</exception>
    public static IObservable<IChangeSet<TDestination>> TransformAsyncCopy<TSource, TDestination>(
        this IObservable<IChangeSet<TSource>> source,
        Func<TSource, Optional<TDestination>, int, Task<TDestination>> transformFactory,
        bool transformOnRefresh = false)
    {
        // Every public overload ends here, so argument checks are repeated at each level and hold
        // even when this overload is called directly.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(transformFactory);
        // transformOnRefresh is passed through unchanged; the refresh behaviour itself lives in
        // TransformAsyncCopy.
        return new TransformAsyncCopy<TSource, TDestination>(source, transformFactory, transformOnRefresh).Run();
    }
    #endregion
}

internal static class FilterEx
{
    /// <summary>
    /// Removes the items of a range change from a mirrored list.
    /// </summary>
    internal static void ClearOrRemoveMany<T>(this IList<T> source, Change<T> change)
    {
        // Comparing counts only: when the range covers as many items as the list holds, clearing
        // is treated as removing every item, which relies on the mirror and the range holding the
        // same items.
        if (source.Count == change.Range.Count)
        {
            source.Clear();
            return;
        }

        // Otherwise each item of the range is removed individually.
        source.RemoveMany(change.Range);
    }
}
