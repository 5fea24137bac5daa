/*
 * Converts between HTuple and .NET values. A reading interface with covariant T and a writing
 * interface with contravariant T are joined in IHalconTypeConverter<T>. That joined interface
 * gives the base Type explicitly as typeof(T), so implementers need not declare it.
 */
using System;
using HalconDotNet;
using MelraLin.Video.Halcon.Extensions;

namespace MelraLin.Video.Halcon.Settings;

public interface IHalconTypeConverter
{
    Type Type { get; }
}

public interface IHalconTypeConverterSource<out T> : IHalconTypeConverter
{
    new Type Type => typeof(T);
    T FromHalconType(HTuple tuple);
}

public interface IHalconTypeConverterTarget<in T> : IHalconTypeConverter
{
    new Type Type => typeof(T);
    HTuple ToHalconType(T val);
}

public interface IHalconTypeConverter<T> : IHalconTypeConverterSource<T>, IHalconTypeConverterTarget<T>
{
    Type IHalconTypeConverter.Type => typeof(T);
}

/// <summary>
/// Used by HalconSettingObservable when no converter is supplied. A null value becomes an empty
/// tuple.
/// </summary>
public sealed class HalconTypeConverterDefault<T> : IHalconTypeConverter<T>
{
    public T FromHalconType(HTuple tuple)
    {
        return tuple.CastSingle<T>();
    }

    public HTuple ToHalconType(T val)
    {
        if (val == null)
            return new HTuple();

        return new HTuple(val);
    }
}

/// <summary>
/// Only 1 reads as true, so 0, 2 and -1 all read as false. Writing sends 1 or 0.
/// </summary>
public sealed class HalconTypeConverterBool : IHalconTypeConverter<bool>
{
    public bool FromHalconType(HTuple tuple)
    {
        return tuple.CastSingle<long>() == 1;
    }

    public HTuple ToHalconType(bool val)
    {
        return new HTuple(val ? 1 : 0);
    }
}

public sealed class HalconTypeConverterArray<T> : IHalconTypeConverter<T[]>
{
    public T[] FromHalconType(HTuple tuple)
    {
        return tuple.CastMulti<T>();
    }

    public HTuple ToHalconType(T[] val)
    {
        return val.CastMulti<T>();
    }
}
