/*
 * Immutable pair of a timeline position and a player callback type, compared field by field so
 * identical states can be suppressed in streams.
 */
namespace MelraLin.TimeLine;

public readonly struct TimeLineState: IEquatable<TimeLineState> {

    public readonly TimeSpan Pos;
    public readonly TimeLinePlayerStateCallbackType State;

    public TimeLineState(TimeSpan pos, TimeLinePlayerStateCallbackType state) : this() {
        Pos   = pos;
        State = state;
    }

    public bool Equals(TimeLineState other) {
        return Pos.Equals(other.Pos) && State == other.State;
    }

    public override bool Equals(object? obj) {
        if (obj == null)
            return false;

        return obj is TimeLineState other && Equals(other);
    }

    public override int GetHashCode() {
        unchecked {
            // Multiplies the position hash by 397 and xors the enum's int value so both fields
            // contribute; unchecked lets the product wrap instead of throwing.
            return (Pos.GetHashCode() * 397) ^ (int)State;
        }
    }

    public static bool operator ==(TimeLineState left, TimeLineState right) {
        return left.Equals(right);
    }

    public static bool operator !=(TimeLineState left, TimeLineState right) {
        return !left.Equals(right);
    }
}
