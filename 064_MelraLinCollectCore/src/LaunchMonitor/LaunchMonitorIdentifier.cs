/*
 * Names a launch monitor by its device type and identifier text, and compares instances by those
 * two fields. ToStringId and FromStringId convert an identifier to and from a compact text made of
 * the numeric type, a dot and the identifier. The serialization constructor and GetObjectData
 * store the same two fields under the keys identifier and type.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.LaunchMonitor
{
    [Serializable]
    [DebuggerDisplay("{Type} {Identifier}")]
    public class LaunchMonitorIdentifier: IHardwareDeviceIdentifier<string, LaunchMonitorTypeEnum>,
                                          IEquatable<LaunchMonitorIdentifier>,
                                          ISerializable
    {
        public const string IdentifierNotSet = $"{nameof(LaunchMonitorIdentifier)}-NotSet";

        /// <summary>
        /// Leaves Identifier empty, whereas the serialization constructor never leaves it blank.
        /// </summary>
        public LaunchMonitorIdentifier()
        {
            Identifier = string.Empty;
            Type = LaunchMonitorTypeEnum.Unknown;
        }

        public LaunchMonitorIdentifier(string identifier, LaunchMonitorTypeEnum type)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentNullException(nameof(identifier));

            Identifier = identifier;
            Type = type;
        }

        /// <summary>
        /// A null or blank stored identifier becomes IdentifierNotSet and a null type becomes
        /// Unknown, so a deserialized object always has a non-blank Identifier.
        /// </summary>
        public LaunchMonitorIdentifier(SerializationInfo info, StreamingContext context)
        {
            Identifier = (string?)info.GetValue("identifier", typeof(string))
                         ?? IdentifierNotSet;

            Type = (LaunchMonitorTypeEnum?) info.GetValue("type", typeof(int))
                   ?? LaunchMonitorTypeEnum.Unknown;

            // ReSharper disable once RedundantCheckBeforeAssignment
            if (string.IsNullOrWhiteSpace(Identifier))
            {
                Identifier = IdentifierNotSet;
            }
        }

        public string Identifier { get; }

        public LaunchMonitorTypeEnum Type { get; }

        public static LaunchMonitorIdentifier? FromStringId(string? stringId)
        {
            if (string.IsNullOrWhiteSpace(stringId))
            {
                return null;
            }

            // Splitting only at the first dot keeps any further dots in the identifier: "3.a.b"
            // gives type 3 and identifier "a.b", which is the text ToStringId produces for that
            // pair.
            string[] splitStringId = stringId.Split('.', 2);

            // Text with no dot throws ArgumentException. A non-numeric prefix makes int.Parse
            // throw, and an empty part after the dot, as in "3.", makes the constructor throw.
            if (splitStringId.Length != 2)
            {
                throw new ArgumentException("Unable to parse as identifier", nameof(stringId));
            }

            LaunchMonitorTypeEnum type = (LaunchMonitorTypeEnum) int.Parse(splitStringId[0]);

            return new LaunchMonitorIdentifier(splitStringId[1], type);
        }

        /// <summary>
        /// Matches any implementation of the interface that has the same Type and an ordinally
        /// equal Identifier; both other Equals overloads route through this rule.
        /// </summary>
        public bool Equals(IHardwareDeviceIdentifier<string, LaunchMonitorTypeEnum>? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            bool typeEqual = Type == other.Type;
            bool identifierEqual = string.Equals(Identifier, other.Identifier);

            return identifierEqual && typeEqual;
        }

        public bool Equals(LaunchMonitorIdentifier? other)
        {
            return Equals((IHardwareDeviceIdentifier<string, LaunchMonitorTypeEnum>?) other);
        }

        public override bool Equals(object? other)
        {
            return Equals(other as IHardwareDeviceIdentifier<string, LaunchMonitorTypeEnum>);
        }

        /// <summary>
        /// Built from the same two fields that Equals compares, so equal identifiers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (Identifier.GetHashCode() * 397) ^ ((int) Type);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("identifier", Identifier);
            info.AddValue("type", (int) Type);
        }

        public override string ToString()
         => $"{nameof(LaunchMonitorIdentifier)}: {Type} {Identifier}";

        public string ToStringId()
            => $"{(int)Type}.{Identifier}";
    }
}
