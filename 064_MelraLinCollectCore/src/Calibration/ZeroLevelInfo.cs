/*
 * Stores a zero level together with the device it belongs to and the time it was last edited.
 * Identity is the device type plus the device id. ZeroData and LastEditedUtc take no part in
 * equality or hashing, so two records for the same device compare equal even when their zero data
 * differs.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Calibration {
    public class ZeroLevelInfo<TZeroData, TIdentifier, THardwareType> : IZeroLevelInfo, IEquatable<IHardwareDeviceIdentifier<TIdentifier, THardwareType>> {
        public THardwareType DeviceType { get; set; }
        public TIdentifier DeviceId { get; set; }
        public DateTime LastEditedUtc { get; set; }
        public TZeroData ZeroData { get; set; }

        /// <summary>
        /// Leaves each property at its type's default value.
        /// </summary>
        public ZeroLevelInfo() { }

        public ZeroLevelInfo(DateTime lastEditedUtc, TZeroData zeroData, TIdentifier deviceId, THardwareType deviceType) {
            LastEditedUtc = lastEditedUtc;
            ZeroData = zeroData;
            DeviceType = deviceType;
            DeviceId = deviceId;
        }

        /// <summary>
        /// Matches the record against a device identifier by type and id, so a stored level can be
        /// found for a given device.
        /// </summary>
        public bool Equals(IHardwareDeviceIdentifier<TIdentifier, THardwareType> other) {
            return other is not null && EqualityComparer<THardwareType>.Default.Equals(DeviceType, other.Type) && EqualityComparer<TIdentifier>.Default.Equals(DeviceId, other.Identifier);
        }

        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived class never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            var other = (ZeroLevelInfo<TZeroData, TIdentifier, THardwareType>) obj;
            return EqualityComparer<THardwareType>.Default.Equals(DeviceType, other.DeviceType) && EqualityComparer<TIdentifier>.Default.Equals(DeviceId, other.DeviceId);
        }

        /// <summary>
        /// Both key properties are settable, and changing one while the object is in a hashed
        /// collection changes its hash, so lookups there stop finding it.
        /// </summary>
        public override int GetHashCode() {
            return (EqualityComparer<THardwareType>.Default.GetHashCode(DeviceType) * 397) ^ EqualityComparer<TIdentifier>.Default.GetHashCode(DeviceId);
        }
    }
}
