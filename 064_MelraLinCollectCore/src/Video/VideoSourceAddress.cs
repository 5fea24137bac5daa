/*
 * Identifies a video hardware device by an address string plus a source type. It is an immutable
 * value with equality and hashing, so it can be compared by value and used as a dictionary key.
 */
using System.Diagnostics;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Video;

[DebuggerDisplay("{Type} {Address}")]
public readonly struct VideoSourceAddress(string address, VideoSourceTypeEnum type)
    : IHardwareDeviceAddress<string, VideoSourceTypeEnum>, IEquatable<VideoSourceAddress>
{
    public string Address { get; } = address;
    public VideoSourceTypeEnum Type { get; } = type;

    public bool Equals(VideoSourceAddress other)
    {
        return string.Equals(Address, other.Address) && Type == other.Type;
    }

    /// <summary>
    /// A null other gives false, because Type is then compared with a null nullable value.
    /// </summary>
    public bool Equals(IHardwareDeviceAddress<string, VideoSourceTypeEnum>? other)
    {
        return string.Equals(Address, other?.Address) && (Type == other?.Type);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        return obj is VideoSourceAddress other && Equals(other);
    }

    /// <summary>
    /// Mixes the address hash, or 0 for a null address such as in a default struct, with the type,
    /// so that equal values hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return ((Address?.GetHashCode() ?? 0) * 397) ^ (int)Type;
    }

    public override string ToString()
    {
        return $"{Type} - {Address}";
    }
}
