/*
 * Holds where an audio device is reached as an address string plus a device type, in an immutable
 * struct. Two values are equal when the address, compared ordinally, and the type both match. The
 * hash multiplies the address hash by 397 and XORs in the type.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Audio {
    public readonly struct AudioDeviceAddress : IHardwareDeviceAddress<string, AudioDeviceTypeEnum>, IEquatable<IHardwareDeviceAddress<string, AudioDeviceTypeEnum>>, IEquatable<AudioDeviceAddress> {
        public const string NotSet = "AudioDeviceAddress-NotSet";

        public string           Address { get; }
        public AudioDeviceTypeEnum Type { get; }

        public AudioDeviceAddress(string address, AudioDeviceTypeEnum type) {
            Address = address;
            Type    = type;
        }

        public bool Equals(AudioDeviceAddress other) {
            return string.Equals(Address, other.Address) && Type == other.Type;
        }

        public bool Equals(IHardwareDeviceAddress<string, AudioDeviceTypeEnum> other) {
            // A null other gives false, because comparing Type with a null lifted type is false.
            return string.Equals(Address, other?.Address) && Type == other?.Type;
        }

        public override bool Equals(object? obj) {
            if (obj == null) return false;

            if (obj is AudioDeviceAddress other) {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode() {
            // A null Address, as in default(AudioDeviceAddress), hashes as 0, so the hash is then
            // just the type value.
            return ((Address != null ? Address.GetHashCode() : 0) * 397) ^ (int) Type;
        }

        public override string ToString() {
            return $"{Type} - {Address}";
        }
    }
}
