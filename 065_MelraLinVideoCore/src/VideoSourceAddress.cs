/*
 * Identifies a video source by an address string plus a source type. Equality and hashing both use
 * the pair, so values with the same address and type can act as the same dictionary key.
 */
using System;
using System.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Core
{
    [DebuggerDisplay("{Type} {Address}")]
    public struct VideoSourceAddress : IHardwareDeviceAddress<string, VideoSourceType>,
        IEquatable<IHardwareDeviceAddress<string, VideoSourceType>>, IEquatable<VideoSourceAddress>
    {
        public VideoSourceAddress(string address, VideoSourceType type)
        {
            Address = address;
            Type = type;
        }

        /// <summary>
        /// Has no initializer, so it is the all-default struct: a null Address and the zero value
        /// of VideoSourceType.
        /// </summary>
        public static VideoSourceAddress Default { get; }
        public string Address { get; }
        public VideoSourceType Type { get; }

        public bool Equals(VideoSourceAddress other)
        {
            return string.Equals(Address, other.Address) && Type == other.Type;
        }

        public bool Equals(IHardwareDeviceAddress<string, VideoSourceType> other)
        {
            // With a null other, both lifted comparisons fail, so the result is always false.
            return string.Equals(Address, other?.Address) && Type == other?.Type;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only a boxed VideoSourceAddress can match here; another IHardwareDeviceAddress
            // implementation returns false even when its address and type agree.
            return obj is VideoSourceAddress && Equals((VideoSourceAddress) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply wrap instead of throwing; a null Address contributes
                // 0, so the hash is just the type's integer value.
                return ((Address != null ? Address.GetHashCode() : 0) * 397) ^ (int) Type;
            }
        }

        public override string ToString()
        {
            return $"{Type} - {Address}";
        }
    }
}
