using System.Collections;

namespace TelnoRen.Utilities;

/// <summary>
/// Orders and equates values by the keys the selectors pick, in the order given: the first key that
/// differs decides the order, and two values are equal when every key is equal. A null value sorts
/// before any other and equals only another null.
/// </summary>
public sealed class ValueComparer<T> : IComparer<T>, IEqualityComparer<T>
{
    private readonly Func<T, object>[] _keySelectors;

    public ValueComparer(params Func<T, object>[] keySelectors)
    {
        _keySelectors = keySelectors ?? throw new ArgumentNullException(nameof(keySelectors));
    }

    public int Compare(T x, T y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x is null)
        {
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        foreach (var keySelector in _keySelectors)
        {
            int result = Comparer.Default.Compare(keySelector(x), keySelector(y));
            if (result != 0)
            {
                return result;
            }
        }

        return 0;
    }

    public bool Equals(T x, T y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x is null || y is null)
        {
            return false;
        }

        return _keySelectors.All(keySelector => object.Equals(keySelector(x), keySelector(y)));
    }

    public int GetHashCode(T obj)
    {
        if (obj is null)
        {
            return 0;
        }

        var hash = new HashCode();
        foreach (var keySelector in _keySelectors)
        {
            hash.Add(keySelector(obj));
        }

        return hash.ToHashCode();
    }
}
