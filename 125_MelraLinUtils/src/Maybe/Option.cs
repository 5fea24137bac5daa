using System;
using System.Collections.Generic;

namespace MelraLin.Utils.Maybe;

/// <summary>
/// Makes options: <see cref="None"/> converts to an empty option of any type, Some holds a value,
/// From holds a value or is empty for null.
/// </summary>
public static class Option
{
    public static OptionNone None => default;

    public static Option<T> Some<T>(T value) => new(value);

    /// <summary>
    /// A null value gives an empty option.
    /// </summary>
    public static Option<T> From<T>(T value) => value is null ? default : new Option<T>(value);

    /// <summary>
    /// The value under key, or an empty option when the key is missing.
    /// </summary>
    public static Option<TValue> TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
        dictionary.TryGetValue(key, out var value) ? new Option<TValue>(value) : default;
}

/// <summary>
/// The empty option before it is given a type; converts implicitly to any <see cref="Option{T}"/>.
/// </summary>
public readonly struct OptionNone
{
}

/// <summary>
/// A value that may be missing. The default instance is empty. A value converts implicitly to an
/// option, null to an empty one.
/// </summary>
public readonly struct Option<T> : IEquatable<Option<T>>
{
    private readonly T _value;

    internal Option(T value)
    {
        _value = value;
        IsSome = true;
    }

    public bool IsSome { get; }

    public bool IsNone => !IsSome;

    /// <summary>
    /// Throws <see cref="MissingValueException"/> on an empty option.
    /// </summary>
    public T Value => IsSome ? _value : throw new MissingValueException($"Option<{typeof(T).Name}> has no value.");

    public static implicit operator Option<T>(OptionNone none) => default;

    public static implicit operator Option<T>(T value) => Option.From(value);

    public bool Equals(Option<T> other) =>
        IsSome == other.IsSome && (IsNone || EqualityComparer<T>.Default.Equals(_value, other._value));

    public override bool Equals(object obj) => obj is Option<T> other && Equals(other);

    public override int GetHashCode() => IsSome ? EqualityComparer<T>.Default.GetHashCode(_value!) : 0;

    public static bool operator ==(Option<T> left, Option<T> right) => left.Equals(right);

    public static bool operator !=(Option<T> left, Option<T> right) => !left.Equals(right);

    public override string ToString() => IsSome ? $"Some({_value})" : "None";
}
