/*
 * Tags a TimeSpan with the frame it is measured in: relative to a timeline's parent, to the root
 * of its hierarchy, or to the timeline itself. Each struct wraps one readonly TimeSpan, keeps its
 * tag through addition and subtraction, and accepts any TimeSpan by implicit conversion. No
 * conversion exists between the three tags, so a root time can't be passed where a self time is
 * wanted. SelfTimeExtensions turns a self time into a root time by finding the path from the root
 * and handing it to TimeLineCalculations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MelraLin.TimeLine;

[DebuggerDisplay("ParentTime {Time}")]
public readonly struct ParentTime : IEquatable<ParentTime>, IEquatable<TimeSpan>
{
    public readonly TimeSpan Time;

    public ParentTime(TimeSpan time)
    {
        Time = time;
    }

    #region Equatable

    /// <summary>
    /// Compares with a bare TimeSpan. The object overload below still returns false for a boxed
    /// TimeSpan, since only a ParentTime matches there.
    /// </summary>
    public bool Equals(TimeSpan other)
    {
        return Time == other;
    }

    public bool Equals(ParentTime other)
    {
        return Time.Equals(other.Time);
    }

    public override bool Equals(object obj)
    {
        return obj switch
        {
            null => false,
            ParentTime other => Equals(other),
            _ => false
        };
    }

    #endregion

    public override int GetHashCode()
    {
        return Time.GetHashCode();
    }

    public override string ToString()
    {
        return "Parent time: " + Time;
    }


    /// <summary>
    /// Addition and subtraction use TimeSpan arithmetic, which throws OverflowException when the
    /// result leaves TimeSpan's range.
    /// </summary>
    public static ParentTime operator +(TimeSpan a, ParentTime b)
    {
        return new ParentTime(a + b.Time);
    }

    public static ParentTime operator +(ParentTime a, ParentTime b)
    {
        return new ParentTime(a.Time + b.Time);
    }

    public static ParentTime operator +(ParentTime a, TimeSpan b)
    {
        return new ParentTime(a.Time + b);
    }

    /// <summary>
    /// Only ParentTime against TimeSpan is defined, and nothing converts a ParentTime to a
    /// TimeSpan. Two ParentTime values are therefore compared with Equals or through Time, not with
    /// ==.
    /// </summary>
    public static bool operator ==(ParentTime a, TimeSpan b)
    {
        return b.Ticks == a.Time.Ticks;
    }

    /// <summary>
    /// Lets a plain TimeSpan be passed wherever a ParentTime is expected, so a value like
    /// TimeSpan.FromSeconds(2) needs no wrapping.
    /// </summary>
    public static implicit operator ParentTime(TimeSpan t)
    {
        return new ParentTime(t);
    }

    public static bool operator !=(ParentTime a, TimeSpan b)
    {
        return !(a == b);
    }

    public static ParentTime operator -(TimeSpan a, ParentTime b)
    {
        return new ParentTime(a - b.Time);
    }

    public static ParentTime operator -(ParentTime a, ParentTime b)
    {
        return new ParentTime(a.Time - b.Time);
    }

    public static ParentTime operator -(ParentTime a, TimeSpan b)
    {
        return new ParentTime(a.Time - b);
    }

    /// <summary>
    /// Negates through the tick count: 5 seconds becomes -5 seconds.
    /// </summary>
    public static ParentTime operator -(ParentTime a)
    {
        return new ParentTime(new TimeSpan(-a.Time.Ticks));
    }
}


/// <summary>
/// Same shape and rules as ParentTime, for times measured from the root of the hierarchy.
/// </summary>
[DebuggerDisplay("RootTime {Time}")]
public readonly struct RootTime : IEquatable<RootTime>, IEquatable<TimeSpan>
{
    public readonly TimeSpan Time;

    public RootTime(TimeSpan time)
    {
        Time = time;
    }

    #region Equatable

    public bool Equals(TimeSpan other)
    {
        return Time == other;
    }

    public bool Equals(RootTime other)
    {
        return Time.Equals(other.Time);
    }

    public override bool Equals(object obj)
    {
        return obj switch
        {
            null => false,
            RootTime other => Equals(other),
            _ => false
        };
    }

    #endregion

    public override int GetHashCode()
    {
        return Time.GetHashCode();
    }

    public override string ToString()
    {
        return "Root time: " + Time;
    }


    public static RootTime operator +(TimeSpan a, RootTime b)
    {
        return new RootTime(a + b.Time);
    }

    public static RootTime operator +(RootTime a, RootTime b)
    {
        return new RootTime(a.Time + b.Time);
    }

    public static RootTime operator +(RootTime a, TimeSpan b)
    {
        return new RootTime(a.Time + b);
    }

    public static bool operator ==(RootTime a, TimeSpan b)
    {
        return b.Ticks == a.Time.Ticks;
    }

    public static implicit operator RootTime(TimeSpan t)
    {
        return new RootTime(t);
    }

    public static bool operator !=(RootTime a, TimeSpan b)
    {
        return !(a == b);
    }

    public static RootTime operator -(TimeSpan a, RootTime b)
    {
        return new RootTime(a - b.Time);
    }

    public static RootTime operator -(RootTime a, RootTime b)
    {
        return new RootTime(a.Time - b.Time);
    }

    public static RootTime operator -(RootTime a, TimeSpan b)
    {
        return new RootTime(a.Time - b);
    }

    public static RootTime operator -(RootTime a)
    {
        return new RootTime(new TimeSpan(-a.Time.Ticks));
    }
}

/// <summary>
/// Same shape and rules as ParentTime, for times local to one timeline.
/// </summary>
[DebuggerDisplay("SelfTime {Time}")]
public readonly struct SelfTime : IEquatable<SelfTime>, IEquatable<TimeSpan>
{
    public readonly TimeSpan Time;

    public SelfTime(TimeSpan time)
    {
        Time = time;
    }

    #region Equatable

    public bool Equals(TimeSpan other)
    {
        return Time == other;
    }

    public bool Equals(SelfTime other)
    {
        return Time.Equals(other.Time);
    }

    public override bool Equals(object obj)
    {
        return obj switch
        {
            null => false,
            SelfTime other => Equals(other),
            _ => false
        };
    }

    #endregion

    public override int GetHashCode()
    {
        return Time.GetHashCode();
    }

    public override string ToString()
    {
        return "Self time: " + Time;
    }


    public static SelfTime operator +(TimeSpan a, SelfTime b)
    {
        return new SelfTime(a + b.Time);
    }

    public static SelfTime operator +(SelfTime a, SelfTime b)
    {
        return new SelfTime(a.Time + b.Time);
    }

    public static SelfTime operator +(SelfTime a, TimeSpan b)
    {
        return new SelfTime(a.Time + b);
    }

    public static bool operator ==(SelfTime a, TimeSpan b)
    {
        return b.Ticks == a.Time.Ticks;
    }

    public static implicit operator SelfTime(TimeSpan t)
    {
        return new SelfTime(t);
    }

    public static bool operator !=(SelfTime a, TimeSpan b)
    {
        return !(a == b);
    }

    public static SelfTime operator -(TimeSpan a, SelfTime b)
    {
        return new SelfTime(a - b.Time);
    }

    public static SelfTime operator -(SelfTime a, SelfTime b)
    {
        return new SelfTime(a.Time - b.Time);
    }

    public static SelfTime operator -(SelfTime a, TimeSpan b)
    {
        return new SelfTime(a.Time - b);
    }

    public static SelfTime operator -(SelfTime a)
    {
        return new SelfTime(new TimeSpan(-a.Time.Ticks));
    }
}

public static class SelfTimeExtensions
{
    /// <summary>
    /// ToList forces GetPathTo's lazy enumeration here, so any exception raised while finding the
    /// path from root to self surfaces in this call.
    /// </summary>
    public static RootTime ToRootTime(this SelfTime time, ITimeLine self, ITimeLineGroup root, Clamp clampLocal = Clamp.None, Clamp clampGlobal = Clamp.None)
    {
        var path = root.GetPathTo(self).ToList();
        return time.ToRootTime(path, clampLocal, clampGlobal);
    }

    /// <summary>
    /// pathBetween must run from the root at index 0 to the timeline whose self time is given. Each
    /// entry before the last is cast to ITimeLineGroup and maps its child's time into its own,
    /// walking from the end back to the root. For [root, g, leaf], g maps the leaf time, then root
    /// maps g's result. A single entry returns the time clamped only by clampLocal, and an empty
    /// list returns it unchanged.
    /// </summary>
    public static RootTime ToRootTime(this SelfTime time, IReadOnlyList<ITimeLine> pathBetween, Clamp clampLocal = Clamp.None, Clamp clampGlobal = Clamp.None)
    {
        return TimeLineCalculations.CalcPosForNestedTimelineRelativeToRoot(pathBetween, time, clampLocal, clampGlobal);
    }
}
