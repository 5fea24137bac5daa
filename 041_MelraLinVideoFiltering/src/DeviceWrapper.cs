/*
 * Pairs a Direct3D 11 device with the creation flags used to build it and gives the pair value
 * equality. Instances come only from Create, and Dispose releases the device.
 */
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering
{
    public class DeviceWrapper : IEquatable<DeviceWrapper>, IDisposable
    {
        public Device Device { get; }

        public DeviceCreationFlags Flags { get; }

        /// <summary>
        /// Private, so Flags always match the flags the device was created with.
        /// </summary>
        private DeviceWrapper(Device device, DeviceCreationFlags flags)
        {
            Device = device;
            Flags = flags;
        }

        public bool Equals(DeviceWrapper other)
        {
            // Wrappers of two separate devices differ even when their flags match.
            return other != null && Flags.Equals(other.Flags) && Device.Equals(other.Device);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check keeps a derived wrapper from equalling a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((DeviceWrapper) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 397 wrap instead of throwing.
                return ((Device != null ? Device.GetHashCode() : 0) * 397) ^ (int) Flags;
            }
        }

        public static bool operator ==(DeviceWrapper left, DeviceWrapper right)
        {
            // object.Equals handles null on either side before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(DeviceWrapper left, DeviceWrapper right)
        {
            return !Equals(left, right);
        }

        public static DeviceWrapper Create(DriverType hardware, DeviceCreationFlags flags)
        {
            return new DeviceWrapper(new Device(hardware, flags), flags);
        }

        public void Dispose()
        {
            Device?.Dispose();
        }
    }
}
