/*
 * Treats two TimeSpans as equal when their difference is under a tolerance, and otherwise orders
 * them normally; it serves as both comparer and equality comparer.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Utils;

public sealed class ImpreciseComparerTimeSpan : IComparer<TimeSpan>, IEqualityComparer<TimeSpan>
{
    private readonly long _tolerance;

    public ImpreciseComparerTimeSpan(TimeSpan tolerance)
    {
        _tolerance = tolerance.Ticks;
    }

    public int Compare(TimeSpan x, TimeSpan y)
    {
        var tmp = Math.Abs((x - y).Ticks);
        return tmp >= _tolerance ? x.CompareTo(y) : 0;
    }

    public bool Equals(TimeSpan x, TimeSpan y)
    {
        return Compare(x, y) == 0;
    }

    public int GetHashCode(TimeSpan obj)
    {
        // Any nonzero tolerance hashes every value to 0, so values that compare equal share a
        // hash.
        var ticks = _tolerance == 0
            ? obj.Ticks
            : 0L;

        return (int)ticks ^ (int)(ticks >> 32);
    }
}
