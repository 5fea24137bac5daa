/*
 * Flag and value helpers for enum types, all using one pattern. AssertIsEnum checks at run time
 * that T is an enum and, for the flag methods, that it carries [Flags]. The value is then widened
 * to long with Convert.ToInt64, the bit operations run on that long, and Enum.ToObject turns the
 * result back into T. The struct constraint alone admits non-enum types, so the run-time check is
 * what rejects them. ExceptOne is a general sequence filter that does not involve enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelraLin.Utils.Attributes;

namespace MelraLin.Utils.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Throws ArgumentException for a non-enum T, or for an enum without FlagsAttribute when
        /// withFlags is true.
        /// </summary>
        public static void AssertIsEnum<T>(bool withFlags = false)
        {
            TypeInfo typeInfo = typeof(T).GetTypeInfo();
            if (!typeInfo.IsEnum)
            {
                throw new ArgumentException($"Type '{typeof(T).FullName}' is not an enum");
            }
            FlagsAttribute attribute = typeInfo.GetCustomAttribute<FlagsAttribute>();
            if (withFlags && attribute == null)
            {
                throw new ArgumentException($"Type '{typeof(T).FullName}' doesn't have the 'Flags' attribute");
            }
        }

        public static T ClearFlags<T>(this T value, T flags) where T : struct
        {
            return SetFlags(value, flags, false);
        }

        /// <summary>
        /// ORs the numeric value of every element; an empty sequence yields the enum value 0.
        /// Example: {1, 4} gives 5.
        /// </summary>
        public static T CombineFlags<T>(this IEnumerable<T> flags) where T : struct
        {
            AssertIsEnum<T>(true);
            long f = 0;
            foreach (T flag in flags)
            {
                long lFlag = Convert.ToInt64(flag);
                f |= lFlag;
            }
            return (T)Enum.ToObject(typeof(T), f);
        }

        /// <summary>
        ///     Retrieves the description of an enum value from its DescriptionAttribute.
        ///     Returns null if the value has no name or is not tagged with the DescriptionAttribute.
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns>Value of the DescriptionAttribute, or null.</returns>
        public static string GetDescription<T>(this T value) where T : struct
        {
            AssertIsEnum<T>();
            string name = Enum.GetName(typeof(T), value);

            if (name == null)
            {
                return null;
            }

            FieldInfo field = typeof(T).GetTypeInfo().GetDeclaredField(name);

            var attribute = field?.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();

            return attribute?.Description;
        }

        /// <summary>
        /// Lists each declared member that shares at least one bit with value, so a zero member
        /// never appears and a composite member appears if any of its bits are set.
        /// </summary>
        public static IList<T> GetFlags<T>(this T value) where T : struct
        {
            AssertIsEnum<T>(true);
            return GetValues<T>().Where(flag => IsFlagSet(value, flag)).ToList();
        }

        public static IList<T> GetValues<T>()
        {
            AssertIsEnum<T>();
            return ((T[])Enum.GetValues(typeof(T))).ToList();
        }

        public static bool IsExactlyOneFlagSet(this Enum e)
        {
            long lValue = Convert.ToInt64(e);

            // Clearing the lowest set bit leaves zero only for a power of two: 4 & 3 is 0, so
            // true; 6 & 5 is 4, so false.
            return lValue != 0 && (lValue & (lValue - 1)) == 0;
        }

        public static bool IsFlagSet<T>(this T value, T flag) where T : struct
        {
            AssertIsEnum<T>(true);
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flag);
            // True when any bit of flag is set, not all of them: a flag of 3 tested against a
            // value of 1 returns true.
            return (lValue & lFlag) != 0;
        }

        public static T SetFlags<T>(this T value, T flags, bool on = true) where T : struct
        {
            AssertIsEnum<T>(true);
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flags);
            if (on)
            {
                lValue |= lFlag;
            }
            else
            {
                // Example: value 6 with flags 4 cleared gives 6 & ~4 = 2.
                lValue &= ~lFlag;
            }
            return (T)Enum.ToObject(typeof(T), lValue);
        }

        public static IEnumerable<T> ExceptOne<T>(this IEnumerable<T> enumerable, T element)
        {
            return enumerable.Where(original => !EqualityComparer<T>.Default.Equals(original, element));
        }
    }
}
