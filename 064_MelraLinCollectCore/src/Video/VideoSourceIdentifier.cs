/*
 * Identifies a video source by an identifier string and a type. It provides value equality,
 * null-aware operators, an implicit conversion from VideoSource, and a "type.identifier" string
 * form that FromStringId parses back.
 */
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Video;

public class VideoSourceIdentifier(string identifier, VideoSourceTypeEnum type)
    : IEquatable<VideoSourceIdentifier>, IEquatable<VideoSource>, IHardwareDeviceIdentifier<string, VideoSourceTypeEnum>
{
    public string Identifier { get; } = identifier;
    public VideoSourceTypeEnum Type { get; } = type;

    public VideoSourceIdentifier()
    : this(string.Empty, VideoSourceTypeEnum.None)
    {
    }

    /// <summary>
    /// Splits at the first dot only, so identifiers may contain dots: "3.cam.0" gives type value 3
    /// and identifier "cam.0". Input with no dot throws ArgumentException, and a non-numeric prefix
    /// makes int.Parse throw.
    /// </summary>
    public static VideoSourceIdentifier FromStringId(string stringId)
    {
        string[] parts = stringId.Split(new[] { '.' }, 2);
        if (parts.Length != 2)
        {
            throw new ArgumentException("Unable to parse as identifier", nameof(stringId));
        }

        var type = (VideoSourceTypeEnum)int.Parse(parts[0]);
        return new VideoSourceIdentifier(parts[1], type);
    }

    /// <summary>
    /// Two nulls count as equal. Otherwise the operator defers to Equals(VideoSourceIdentifier),
    /// which returns false for a null right side.
    /// </summary>
    public static bool operator ==(VideoSourceIdentifier left, VideoSourceIdentifier right)
    {
        return left is null ? right is null : left.Equals(right);
    }

    public static implicit operator VideoSourceIdentifier(VideoSource videoSource)
    {
        return new VideoSourceIdentifier(videoSource.Identifier, videoSource.Type);
    }

    public static bool operator !=(VideoSourceIdentifier left, VideoSourceIdentifier right)
    {
        return left is null ? right is not null : !left.Equals(right);
    }

    public bool Equals(IHardwareDeviceIdentifier<string, VideoSourceTypeEnum>? other)
    {
        if (other is null) return false;
        return EqualityComparer<string>.Default.Equals(Identifier, other.Identifier) && Type == other.Type;
    }

    /// <summary>
    /// A null VideoSource yields false, since Type never equals a null nullable.
    /// </summary>
    public bool Equals(VideoSource? other) => EqualityComparer<string>.Default.Equals(Identifier, other?.Identifier) && Type == other?.Type;

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        return obj is VideoSourceIdentifier other && Equals(other);
    }

    public bool Equals(VideoSourceIdentifier? other)
    {
        if (other is null) return false;
        // Compares identifiers with invariant-culture rules, whereas the other Equals overloads
        // use the default string comparer.
        return string.Equals(Identifier, other.Identifier, StringComparison.InvariantCulture) && Type == other.Type;
    }

    /// <summary>
    /// Uses the same hash mix as VideoSourceAddress: the identifier hash times 397, XORed with the
    /// type's integer value.
    /// </summary>
    public override int GetHashCode()
    {
        return ((Identifier?.GetHashCode() ?? 0) * 397) ^ (int)Type;
    }

    public override string ToString()
    {
        return $"VSI: {Type} {Identifier}";
    }

    public string ToStringId()
    {
        return $"{(int)Type}.{Identifier}";
    }
}
