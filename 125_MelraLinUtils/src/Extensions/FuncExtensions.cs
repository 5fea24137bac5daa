/*
 * Wraps a function in a cache keyed by its argument that many threads can share. Each call makes
 * its own dictionary, which lives in the returned closure, and the second overload uses the given
 * comparer to match arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using JetBrains.Annotations;

namespace MelraLin.Utils.Extensions
{
	[PublicAPI]
	public static class FuncExtensions
	{
		/// <exception cref="Exception">if func raises one</exception>
		public static Func<TInput, TRet> ThreadsafeMemoize<TInput, TRet>([InstantHandle, NotNull] this Func<TInput, TRet> func)
		{
			var cache = new ConcurrentDictionary<TInput, TRet>();
			// Under contention GetOrAdd may run func more than once for the same key, but it keeps
			// only one result.
			return argument => cache.GetOrAdd(argument, func);
		}
	
		/// <exception cref="Exception">if func raises one</exception>
		public static Func<TInput, TRet> ThreadsafeMemoize<TInput, TRet>([InstantHandle, NotNull] this Func<TInput, TRet> func, IEqualityComparer<TInput> comparer)
		{
			var cache = new ConcurrentDictionary<TInput, TRet>(comparer);
			return argument => cache.GetOrAdd(argument, func);
		}
	}
}
