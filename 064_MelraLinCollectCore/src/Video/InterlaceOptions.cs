/*
 * Mutable value pairing a field order with an interlaced-buffer flag, with value equality over
 * both fields.
 */
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

public struct InterlaceOptions : IEquatable<InterlaceOptions>
{
    /// <summary>
    ///     The resulting field order in the mediatype.
    /// </summary>
    public VideoInterlacedMode FieldOrder;

    /// <summary>
    ///     Set to true to use interlaced buffers.
    /// </summary>
    public bool Interlaced;

    public bool Equals(InterlaceOptions other)
    {
        return FieldOrder == other.FieldOrder && Interlaced == other.Interlaced;
    }

    public override bool Equals(object? obj)
    {
        return obj is InterlaceOptions other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Multiplying the field order by 397 keeps mode 1 unset apart from mode 0 set. A plain XOR
        // would give 1 for both, since true hashes to 1 and false to 0.
        return ((int)FieldOrder * 397) ^ Interlaced.GetHashCode();
    }

    public static bool operator ==(InterlaceOptions left, InterlaceOptions right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(InterlaceOptions left, InterlaceOptions right)
    {
        return !left.Equals(right);
    }
}
