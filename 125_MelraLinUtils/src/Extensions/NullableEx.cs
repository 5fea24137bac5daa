/*
 * Maps a nullable struct through a converter when it has a value. Otherwise it falls back to a
 * default, a supplied value, a lazily computed value, or an empty DynamicData Optional. Switch
 * runs one of two actions instead of returning a result.
 */
using System;
using DynamicData.Kernel;

namespace MelraLin.Utils.Extensions
{
    public static class NullableEx
    {
        public static TOut Convert<TIn, TOut>(this TIn? optionalValue, Func<TIn, TOut> convertFunc)
            where TIn : struct
        {
            return optionalValue.HasValue ? convertFunc(optionalValue.Value) : default(TOut);
        }

        public static TOut Convert<TIn, TOut>(this TIn? optionalValue, Func<TIn, TOut> convertFunc, TOut defaultValue)
            where TIn : struct
        {
            return optionalValue.HasValue ? convertFunc(optionalValue.Value) : defaultValue;
        }

        public static Optional<TValue> Convert<TValue>(this TValue? optionalValue)
            where TValue : struct
        {
            return optionalValue.HasValue ? Optional.Some(optionalValue.Value) : Optional<TValue>.None;
        }

        public static TOut Convert<TIn, TOut>(
            this TIn? optionalValue,
            Func<TIn, TOut> convertFunc,
            Func<TOut> defaultValueFunc)
            where TIn : struct
        {
            // defaultValueFunc runs only when there is no value, so an expensive fallback is never
            // computed needlessly.
            return optionalValue.HasValue ? convertFunc(optionalValue.Value) : defaultValueFunc();
        }

        public static TOut ConvertOrDefault<TIn, TOut>(this TIn? optionalValue, Func<TIn, TOut> convertFunc)
            where TIn : struct where TOut : struct
        {
            // Same result as the first Convert overload, but limited to struct outputs.
            return optionalValue.HasValue ? convertFunc(optionalValue.Value) : default(TOut);
        }

        /// <summary>
        /// With no nullValueFunc, a null input does nothing.
        /// </summary>
        public static void Switch<TIn>(this TIn? optionalValue, Action<TIn> hasValueFunc, Action nullValueFunc = null) where TIn : struct
        {
            if (!optionalValue.HasValue)
            {
                nullValueFunc?.Invoke();
            }
            else
            {
                hasValueFunc(optionalValue.Value);
            }
        }
    }
}
