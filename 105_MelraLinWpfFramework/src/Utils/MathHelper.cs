namespace MelraLin.Utils;

/// <summary>
/// Small numeric helpers.
/// </summary>
public static class MathHelper
{
    /// <summary>Limits <paramref name="value"/> to [<paramref name="min"/>, <paramref name="max"/>].</summary>
    public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
    {
        if (value.CompareTo(min) < 0) return min;
        if (value.CompareTo(max) > 0) return max;
        return value;
    }

    /// <summary>The larger of the two values (the first when they are equal); also passed as a combine function.</summary>
    public static T Max<T>(T a, T b) where T : IComparable<T> => b.CompareTo(a) > 0 ? b : a;
}
