using System;
using System.Collections.Generic;

using DynamicData.Kernel;

namespace MelraLin.Utils.Extensions {
    public static class OptionalEx {
        /// <summary>Combines two optionals into either a third value or null.</summary>
        public static Optional<TResult> Combine<T1, T2, TResult>(this Optional<T1> a1, Optional<T2> a2, Func<T1, T2, TResult> valueFunc) {
            // valueFunc runs only when both optionals have values; its result is then wrapped as
            // an optional.
            return a1.HasValue && a2.HasValue ? valueFunc(a1.Value, a2.Value) : Optional<TResult>.None;
        }

        /// <summary>Returns whether both optionals have values that satisfy the given condition.</summary>
        public static bool CombineIf<T1, T2>(this Optional<T1> a1, Optional<T2> a2, Func<T1, T2, bool> valueFunc) {
            return a1.HasValue && a2.HasValue && valueFunc(a1.Value, a2.Value);
        }

        /// <summary>Combines two optionals into either a third value or fallback value.</summary>
        public static TResult CombineOr<T1, T2, TResult>(this Optional<T1> a1, Optional<T2> a2, Func<T1, T2, TResult> valueFunc, Func<TResult> fallbackFunc) {
            if (!a1.HasValue || !a2.HasValue) {
                return fallbackFunc();
            }

            return valueFunc(a1.Value, a2.Value);
        }

        /// <summary>Combines three optionals into either a fourth value or fallback value.</summary>
        public static TResult CombineOr<T1, T2, T3, TResult>(this Optional<T1> a1, Optional<T2> a2, Optional<T3> a3, Func<T1, T2, T3, TResult> valueFunc, Func<TResult> fallbackFunc) {
            if (!a1.HasValue || !a2.HasValue || !a3.HasValue) {
                return fallbackFunc();
            }

            return valueFunc(a1.Value, a2.Value, a3.Value);
        }

        /// <summary>Combines four optionals into either a fifth value or fallback value.</summary>
        public static TResult CombineOr<T1, T2, T3, T4, TResult>(this Optional<T1> a1, Optional<T2> a2, Optional<T3> a3, Optional<T4> a4, Func<T1, T2, T3, T4, TResult> valueFunc, Func<TResult> fallbackFunc) {
            if (!a1.HasValue || !a2.HasValue || !a3.HasValue || !a4.HasValue) {
                return fallbackFunc();
            }

            return valueFunc(a1.Value, a2.Value, a3.Value, a4.Value);
        }

        /// <summary>Combines two optionals into either a third value or default value.</summary>
        public static TResult CombineOrDefault<T1, T2, TResult>(this Optional<T1> a1, Optional<T2> a2, Func<T1, T2, TResult> valueFunc) {
            return a1.CombineOr(a2, valueFunc, fallbackFunc: () => default(TResult));
        }

        /// <summary>Converts the optional into either a value or default.</summary>
        public static TResult ConvertOr<T1, TResult>(this Optional<T1> a1, Func<T1, TResult> valueFunc, TResult fallbackValue) {
            return a1.HasValue ? valueFunc(a1.Value) : fallbackValue;
        }

        /// <summary>Nullable to Optional</summary>
        public static Optional<T> FromNullable<T>(this T? val) where T : struct {
            // A null Nullable becomes None; any other value, including default, becomes a present
            // optional.
            return val == null ? Optional<T>.None : val.GetValueOrDefault();
        }

        /// <summary>
        ///     Executes the given generic function if the value is empty.
        /// </summary>
        public static Optional<T> Or<T>(this Optional<T> opt, Action func) {
            if (!opt.HasValue) {
                func();
            }

            return opt;
        }
    }
}
