using System;
using System.Collections.Generic;

namespace MelraLin.Utils.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// True when value equals default(T) under the default equality comparer: null, 0, false,
        /// or a struct with all fields at their defaults.
        /// </summary>
        public static bool IsDefault<T>(this T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default);
        }

        /// <summary>
        /// Passes the value through func, so that a conversion can be chained in an expression.
        /// </summary>
        public static TOut Map<TIn, TOut>(this TIn value, Func<TIn, TOut> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            return func(value);
        }
    }
}
