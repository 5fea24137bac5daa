/*
 * Caches a function's results per argument in a dictionary held by the returned delegate. Entries
 * are never removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace MelraLin.Utils.NetFx.Extensions
{
    public static class FuncExtensions
    {
        [PublicAPI]
        public static Func<TInput, TRet> ThreadsafeMemoize<TInput, TRet>(this Func<TInput, TRet> func)
        {
            var cache = new ConcurrentDictionary<TInput, TRet>();

            // Under contention, GetOrAdd may call func more than once for the same key, but it
            // stores only one result. A null argument throws.
            return argument => cache.GetOrAdd(argument, func);
        }

        [PublicAPI]
        public static Func<TInput, TRet> ThreadsafeMemoize<TInput, TRet>(this Func<TInput, TRet> func, IEqualityComparer<TInput> comparer)
        {
            var cache = new ConcurrentDictionary<TInput, TRet>(comparer);

            return argument => cache.GetOrAdd(argument, func);
        }
    }
}
