/*
 * Equality comparer that matches objects by reference identity and hashes with
 * RuntimeHelpers.GetHashCode, ignoring any Equals or GetHashCode overrides on T.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Common;

public class ObjectReferenceEqualityComparer<T> : EqualityComparer<T> where T : class
{
    private static IEqualityComparer<T>? _defaultComparer;

    /// <summary>
    /// The shared instance is created on first use and hides the base Default.
    /// </summary>
    public new static IEqualityComparer<T> Default =>
        _defaultComparer ?? (_defaultComparer = new ObjectReferenceEqualityComparer<T>());

    public override bool Equals(T? x, T? y) => x == y;

    public override int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
}
