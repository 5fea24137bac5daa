/*
 * Converts between HTuple and CLR values in both directions. CastSingle reads one element, and the
 * two CastMulti overloads build a tuple from an array or an array from a tuple. Each one switches
 * on the tuple element type or the runtime array type. Numeric elements go through
 * Convert.ChangeType, or through invariant-culture strings when the target is string. The frame
 * grabber parameter readers rely on these conversions.
 */
using System;
using System.Globalization;
using System.Linq;
using HalconDotNet;

namespace MelraLin.Video.Halcon.Extensions;

public static class HTupleExtensions
{
    public static T CastSingle<T>(this HTuple tuple)
    {
        // A null or EMPTY tuple yields default(T), so callers cannot tell it apart from a real
        // zero.
        if (tuple == null)
            return default;
        
        if (tuple.Length > 1)
            throw new ArgumentException("Tuple length is > 1");
        
        switch (tuple.Type)
        {
            case HTupleType.EMPTY:
                return default;
            case HTupleType.INTEGER:
                // The invariant culture keeps formatting stable; for example 2.5 becomes "2.5" and
                // never "2,5".
                if (typeof(T) == typeof(string))
                    return (T)(object)Convert.ToString(tuple.I, CultureInfo.InvariantCulture);
                // Convert.ChangeType rounds where needed: a DOUBLE of 2.7 read as int gives 3.
                return (T)Convert.ChangeType(tuple.I, typeof(T));
            case HTupleType.LONG:
                if (typeof(T) == typeof(string))
                    return (T)(object)Convert.ToString(tuple.L, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(tuple.L, typeof(T));
            case HTupleType.DOUBLE:
                if (typeof(T) == typeof(string))
                    return (T)(object)Convert.ToString(tuple.D, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(tuple.D, typeof(T));
            case HTupleType.STRING:
                // This is a plain cast, so it works only when T is string or object; any other T
                // throws InvalidCastException.
                return (T)(object)tuple.S;
            case HTupleType.MIXED:
                if (typeof(T) == typeof(int))
                    return (T)(object)tuple.I;
                if (typeof(T) == typeof(long))
                    return (T)(object)tuple.L;
                if (typeof(T) == typeof(double))
                    return (T)(object)tuple.D;
                if (typeof(T) == typeof(string))
                    return (T)(object)tuple.S;
                // For other target types the element is returned as object and cast to T.
                return (T)(object)tuple.O;
            default:
                throw new ArgumentOutOfRangeException(nameof(tuple), $"Tuple type is not supported ({tuple.Type})");
        }
    }

    public static HTuple CastMulti<T>(this T[] values)
    {
        if (values == null)
            return null;

        if (values.Length < 1)
            return new HTuple();
        
        // The switch uses the runtime array type, so a string[] passed as an object[] takes the
        // string path.
        var valuesType = values.GetType();
        if (valuesType == typeof(int[]))
            return new HTuple(values.Cast<int>().ToArray());
        if (valuesType == typeof(long[]))
            return new HTuple(values.Cast<long>().ToArray());
        if (valuesType == typeof(double[]))
            return new HTuple(values.Cast<double>().ToArray());
        if (valuesType == typeof(string[]))
            return new HTuple(values.Cast<string>().ToArray());
        if (valuesType == typeof(object[]))
            return new HTuple(values.Cast<object>().ToArray());
        
        // Other element types such as float[] or bool[] are rejected.
        throw new ArgumentOutOfRangeException(nameof(values), $"Array type is not supported ({valuesType})");
    }

    public static T[] CastMulti<T>(this HTuple tuple)
    {
        if (tuple == null)
            return null;

        if (tuple.Length < 0)
            throw new ArgumentException("Tuple length is < 0");

        // An empty tuple gives an empty array, while a null tuple gives null.
        if (tuple.Length == 0)
            return [];

        switch (tuple.Type)
        {
            case HTupleType.EMPTY:
                return [];
            case HTupleType.INTEGER:
                if (typeof(T) == typeof(string))
                    return (T[])(object)tuple.IArr.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
                // Each element is boxed after ChangeType so that Cast<T> can unbox it to T.
                return tuple.IArr.Select(v => (object)Convert.ChangeType(v, typeof(T))).Cast<T>().ToArray();
            case HTupleType.LONG:
                if (typeof(T) == typeof(string))
                    return (T[])(object)tuple.LArr.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
                return tuple.LArr.Select(v => (object)Convert.ChangeType(v, typeof(T))).Cast<T>().ToArray();
            case HTupleType.DOUBLE:
                if (typeof(T) == typeof(string))
                    return (T[])(object)tuple.DArr.Select(d => Convert.ToString(d, CultureInfo.InvariantCulture)).ToArray();
                return tuple.DArr.Select(v => (object)Convert.ChangeType(v, typeof(T))).Cast<T>().ToArray();
            case HTupleType.STRING:
                // STRING and MIXED reuse the tuple's arrays by direct cast, so T must be string or
                // object respectively, or the cast throws.
                return (T[])(object)tuple.SArr;
            case HTupleType.MIXED:
                return (T[])(object)(object[])tuple.ToOArr();
            default:
                throw new ArgumentOutOfRangeException(nameof(tuple), $"Tuple type is not supported ({tuple.Type})");
        }
    }
}
