/*
 * Names an audio device by a string identifier and a device type. The pair can be persisted in two
 * ways: as ISerializable fields, or as the compact "type.identifier" text that ToStringId writes
 * and FromStringId reads back. Equality and hashing use only these two values. Any other
 * implementation of the identifier interface that holds the same values compares equal.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Audio {
    public enum AudioDeviceTypeEnum {
        None,
        DirectSound,
        CoreAudio,
        Mobile,
    }

    [Serializable] [DebuggerDisplay("{Type} {Identifier}")]
    public class AudioDeviceIdentifier : IHardwareDeviceIdentifier<string, AudioDeviceTypeEnum>, IEquatable<IHardwareDeviceIdentifier<string, AudioDeviceTypeEnum>>, ISerializable, IEquatable<AudioDeviceIdentifier> {
        public const string IdentifierNotSet = "AudioDeviceIdentifier-NotSet";

        public string Identifier { get; }
        public AudioDeviceTypeEnum Type { get; }
        /// <summary>
        /// True for CoreAudio and DirectSound; Mobile and None give false.
        /// </summary>
        public bool IsWindowsAudioEndpoint => Type is AudioDeviceTypeEnum.CoreAudio or AudioDeviceTypeEnum.DirectSound;

        /// <summary>
        /// Yields an empty identifier of type None, a value the checking constructor below would
        /// reject.
        /// </summary>
        public AudioDeviceIdentifier() {
            Identifier = string.Empty;
            Type = AudioDeviceTypeEnum.None;
        }

        public AudioDeviceIdentifier(string identifier, AudioDeviceTypeEnum type) {
            // Null, empty and whitespace-only input all throw ArgumentNullException, so an
            // instance built here always has visible identifier text.
            if (string.IsNullOrWhiteSpace(identifier)) {
                throw new ArgumentNullException(nameof(identifier));
            }

            Identifier = identifier;
            Type       = type;
        }

        public AudioDeviceIdentifier(SerializationInfo info, StreamingContext context) {
            // GetValue throws when a name is missing, so these fallbacks only cover a stored null.
            Identifier = (string) info.GetValue("identifier", typeof(string)) ?? IdentifierNotSet;
            Type = (AudioDeviceTypeEnum) (info.GetValue("type", typeof(int)) ?? AudioDeviceTypeEnum.None);
        }

        public static AudioDeviceIdentifier? FromStringId(string stringId) {
            if (string.IsNullOrWhiteSpace(stringId)) {
                return null;
            }

            // The split stops at the first dot, so dots stay inside the identifier: "1.abc.def"
            // gives type 1, DirectSound, and identifier "abc.def". Input without a dot yields one
            // part and throws ArgumentException.
            var split = stringId.Split('.', 2);

            if (split.Length != 2) {
                throw new ArgumentException("Unable to parse as identifier", nameof(stringId));
            }

            // int.Parse throws on a non-numeric prefix; a numeric prefix is cast to the enum as it
            // stands.
            var type = (AudioDeviceTypeEnum) int.Parse(split[0]);

            // A whitespace-only remainder, as in "2. ", makes the constructor throw.
            return new AudioDeviceIdentifier(split[1], type);
        }

        public bool Equals(IHardwareDeviceIdentifier<string, AudioDeviceTypeEnum>? other) {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(Identifier, other.Identifier) && Type == other.Type;
        }

        public virtual bool Equals(AudioDeviceIdentifier? other) {
            return Equals((IHardwareDeviceIdentifier<string, AudioDeviceTypeEnum>) other);
        }

        /// <summary>
        /// Any object that implements the identifier interface can match, not only this class.
        /// </summary>
        public override bool Equals(object? other) {
            return Equals(other as IHardwareDeviceIdentifier<string, AudioDeviceTypeEnum>);
        }

        public override int GetHashCode() {
            return (Identifier.GetHashCode() * 397) ^ (int) Type;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("identifier", Identifier);
            info.AddValue("type", (int) Type);
        }

        public override string ToString() {
            return $"{nameof(AudioDeviceIdentifier)}: {Type} {Identifier}";
        }

        public string ToStringId() {
            // Writes the form that FromStringId reads: CoreAudio with identifier "abc" becomes
            // "2.abc".
            return $"{(int) Type}.{Identifier}";
        }
    }
}
