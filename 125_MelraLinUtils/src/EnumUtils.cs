/*
 * Thin generic wrappers over System.Enum for checking and parsing enum values; TryParse returns
 * null instead of throwing.
 */
using System;
using System.Reflection;

namespace MelraLin.Utils
{
    public static class EnumUtils
    {
        public static bool IsValueDefinedAndNonComposite<T>(T value) where T : struct, IComparable, IFormattable
        {
            // Flag combinations that are not declared as a single member report false.
            return Enum.IsDefined(typeof(T), value);
        }

        public static T Parse<T>(string str, bool ignoreCase = true) where T : struct
        {
            return (T)Enum.Parse(typeof(T), str, ignoreCase);
        }

        public static T? TryParse<T>(string str, bool ignoreCase = true) where T : struct
        {
            // A non-enum T, or null or blank input, yields null. Numeric text still parses even
            // when no member has that value.
            if (!typeof(T).GetTypeInfo().IsEnum 
                || String.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            T result;
            var success = Enum.TryParse(str, ignoreCase, out result);

            if (!success)
            {
                return null;
            }

            return result;
        }
    }
}
