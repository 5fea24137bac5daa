/*
 * Adds a cache read that yields a fallback value instead of an error when getting the key fails.
 */
using System;
using Akavache;
using System.Reactive.Linq;

namespace TelnoRen.Model.Extensions;

internal static class IBlobCacheEx
{
    public static IObservable<T> GetObjectOrDefault<T>(this IBlobCache cache, string key, T defaultValue = default)
    {
        return cache.GetObject<T>(key)
                    .Catch(Observable.Return(defaultValue));
    }
}
