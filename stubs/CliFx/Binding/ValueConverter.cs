// Stand-in for CliFx: turns the text given for an option into the property's type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CliFx.Binding
{
    internal static class ValueConverter
    {
        /// <summary>The element type of an array or generic sequence property; null for a single value (string included).</summary>
        public static Type GetElementType(Type type)
        {
            if (type == typeof(string))
            {
                return null;
            }
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericArguments().Length == 1
                && typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        public static object ConvertSequence(Type targetType, IReadOnlyList<string> values)
        {
            var elementType = GetElementType(targetType);
            var array = Array.CreateInstance(elementType, values.Count);
            for (var i = 0; i < values.Count; i++)
            {
                array.SetValue(ConvertSingle(elementType, values[i]), i);
            }
            if (targetType.IsAssignableFrom(array.GetType()))
            {
                return array;
            }
            // List<T>, HashSet<T>, ...: a constructor taking the values.
            var ctor = targetType.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(elementType) })
                ?? throw new FormatException($"Cannot bind several values to {targetType.Name}.");
            return ctor.Invoke(new object[] { array });
        }

        /// <summary>
        /// Custom converters named on the option attribute are never consulted here, unlike CliFx.
        /// </summary>
        public static object ConvertSingle(Type targetType, string value)
        {
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (underlying != null)
            {
                return value == null ? null : ConvertSingle(underlying, value);
            }
            if (targetType == typeof(string) || targetType == typeof(object))
            {
                return value;
            }
            if (targetType == typeof(bool))
            {
                return value == null || bool.Parse(value);
            }
            if (value == null)
            {
                throw new FormatException("A value is required.");
            }
            if (targetType.IsEnum)
            {
                // Names are matched without regard to case; a flags enum takes a comma-separated list.
                return Enum.Parse(targetType, value, ignoreCase: true);
            }
            if (targetType.IsPrimitive || targetType == typeof(decimal))
            {
                return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }

            var parseWithProvider = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string), typeof(IFormatProvider) });
            if (parseWithProvider != null && parseWithProvider.ReturnType == targetType)
            {
                return Invoke(parseWithProvider, value, CultureInfo.InvariantCulture);
            }
            var parse = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) });
            if (parse != null && parse.ReturnType == targetType)
            {
                return Invoke(parse, value);
            }
            var ctor = targetType.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
            {
                try
                {
                    return ctor.Invoke(new object[] { value });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw e.InnerException;
                }
            }
            throw new FormatException($"Cannot convert a value to {targetType.Name}.");
        }

        private static object Invoke(MethodInfo method, params object[] arguments)
        {
            try
            {
                return method.Invoke(null, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }
    }
}
