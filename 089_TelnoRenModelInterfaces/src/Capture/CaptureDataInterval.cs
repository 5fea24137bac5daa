/*
 * Pairs a captured time interval with a trigger time as an immutable value compared field by
 * field. Both == and != go through Equals(CaptureDataInterval), so both fields together decide
 * equality and the hash.
 */
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Capture;

public readonly struct CaptureDataInterval(TimeInterval captureTimeInterval, TimeSpan triggerTime)
    : IEquatable<CaptureDataInterval>
{
    public TimeInterval CaptureTimeInterval { get; } = captureTimeInterval;
    public TimeSpan TriggerTime { get; } = triggerTime;

    public bool Equals(CaptureDataInterval other)
    {
        return CaptureTimeInterval.Equals(other.CaptureTimeInterval) && TriggerTime.Equals(other.TriggerTime);
    }

    public override bool Equals(object? obj)
    {
        return obj is CaptureDataInterval other && Equals(other);
    }

    public override int GetHashCode()
    {
        // C# precedence evaluates this as (interval hash * 397) ^ trigger hash. The multiply
        // spreads the first hash so the two fields do not simply XOR together.
        return CaptureTimeInterval.GetHashCode() * 397 ^ TriggerTime.GetHashCode();
    }

    public static bool operator ==(CaptureDataInterval left, CaptureDataInterval right) => left.Equals(right);
    public static bool operator !=(CaptureDataInterval left, CaptureDataInterval right) => !left.Equals(right);
}
