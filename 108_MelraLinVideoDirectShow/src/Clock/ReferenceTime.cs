/*
 * A DirectShow reference time, a signed count of 100 ns units, the same unit as TimeSpan ticks.
 * Conversion to and from TimeSpan therefore copies the value unchanged. Equality and ordering
 * compare Value only.
 */
namespace MelraLin.Video.DirectShow.Clock;

public readonly struct ReferenceTime : IEquatable<ReferenceTime>
{
    /// <summary>
    /// Equal to long.MaxValue. The + operator returns it when two positive values overflow.
    /// </summary>
    public const long MAX_TIME = 0x7fffffffffffffffL;

    public readonly long Value;

    public TimeSpan AsTimeSpan => TimeSpan.FromTicks(Value);

    public ReferenceTime(long value)
    {
        Value = value;
    }

    public bool Equals(ReferenceTime other)
    {
        return Value == other.Value;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null) return false;
        if (obj is ReferenceTime time)
        {
            return Equals(time);
        }
        return false;
    }

    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }

    public override string ToString()
    {
        return Value.ToString();
    }


    /// <summary>
    /// Saturates only when both operands are positive and the sum wraps negative. For example,
    /// MAX_TIME + 1 yields MAX_TIME.
    /// </summary>
    public static ReferenceTime operator +(ReferenceTime a, ReferenceTime b)
    {
        long v = a.Value + b.Value;
        if (a.Value > 0 && b.Value > 0 && v < 0)
        {
            return new ReferenceTime(MAX_TIME);
        }
        return new ReferenceTime(v);
    }

    /// <summary>
    /// Floors at zero: 5 - 8 yields 0, not -3. A zero result therefore cannot tell "earlier" from
    /// "equal".
    /// </summary>
    public static ReferenceTime operator -(ReferenceTime a, ReferenceTime b)
    {
        long v = a.Value - b.Value;
        if (v < 0) 
            return new ReferenceTime(0);

        return new ReferenceTime(v);
    }

#pragma warning disable S2328 // "GetHashCode" should not reference mutable fields
    public static bool operator ==(ReferenceTime a, ReferenceTime b)
    {
        return a.Value == b.Value;
    }
#pragma warning restore S2328 // "GetHashCode" should not reference mutable fields

    public static bool operator <(ReferenceTime a, ReferenceTime b)
    {
        return a.Value < b.Value;
    }

    public static bool operator >(ReferenceTime a, ReferenceTime b)
    {
        return a.Value > b.Value;
    }

    public static bool operator >=(ReferenceTime a, ReferenceTime b)
    {
        return a.Value >= b.Value;
    }

    public static bool operator <=(ReferenceTime a, ReferenceTime b)
    {
        return a.Value <= b.Value;
    }

    public static bool operator !=(ReferenceTime a, ReferenceTime b)
    {
        return ! (a.Value == b.Value);
    }

    /// <summary>
    /// 1 ms becomes a Value of 10,000, since both types count 100 ns ticks.
    /// </summary>
    public static implicit operator ReferenceTime(TimeSpan value)
    {
        return new ReferenceTime(value.Ticks);
    }

    public static implicit operator ReferenceTime(long value)
    {
        return new ReferenceTime(value);
    }
}
