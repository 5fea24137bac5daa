/*
 * Pressure pad settings built on DeviceSettings. DeviceType is combined with AddressInternal or
 * IdentifierInternal to form a PressurePadAddress or PressurePadIdentifier. The XmlIgnore
 * properties keep only those underlying values in the XML.
 */
using TelnoRen.Collect.HardwareVersions;

using MelraLin.Collect.Core.PressurePad;

using System;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program {
    [Serializable]
    public class PressurePadSettings : DeviceSettings,
                                       IEquatable<PressurePadIdentifier> {

        public PressurePadSettings() { }

        /// <summary>
        /// A null, empty or whitespace name leaves Name unset.
        /// </summary>
        public PressurePadSettings(string name) {
            if (!string.IsNullOrWhiteSpace(name))
                Name = name;
        }

        [XmlIgnore]
        public PressurePadAddress Address {
            // Built through the implicit operator, so each read returns a new PressurePadAddress.
            get => this;
            set {
                DeviceType = value.Type;
                AddressInternal = value.Address;
            }
        }

        public PressurePadDeviceType DeviceType { get; set; }

        [XmlIgnore]
        public PressurePadIdentifier Identifier {
            get => this;
            set {
                // Assigning null resets DeviceType to its default and clears IdentifierInternal.
                DeviceType = value?.Type ?? default;
                IdentifierInternal = value?.Identifier;
            }
        }

        public static implicit operator PressurePadAddress(PressurePadSettings ppSettings)
            => new PressurePadAddress(ppSettings.AddressInternal, ppSettings.DeviceType);

        public static implicit operator PressurePadIdentifier(PressurePadSettings ppSettings)
            => new PressurePadIdentifier(ppSettings.IdentifierInternal, ppSettings.DeviceType);

        /// <summary>
        /// Converts this object to a PressurePadIdentifier and compares it with
        /// PressurePadIdentifier.Equals.
        /// </summary>
        public bool Equals(PressurePadIdentifier other) {
            if (other is null) return false;
            return other.Equals((PressurePadIdentifier)this);
        }
    }
}
