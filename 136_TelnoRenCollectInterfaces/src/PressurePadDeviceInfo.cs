using TelnoRen.Collect.Common;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// Pairs an identifier and an availability flag with a pressure pad device whose address and
    /// type are read through.
    /// </summary>
    public class PressurePadDeviceInfo
    {
        public readonly string DeviceId;
        public readonly IPressurePadDevice Device;

        /// <summary>
        /// This is the address of the device used for connecting to the pressure pad.  Mainly for serial
        /// port numbers, but can be anything.  
        /// In order for this device to be used, the device's device address needs to
        /// be enumerable in the hardware implementation.
        /// </summary>
        public string DeviceAddress { get { return Device.DeviceAddress; } }
        /// <summary>
        /// Unlike the address and type, availability is stored here and can differ from the
        /// device's own connection state.
        /// </summary>
        public bool IsDeviceAvailable { get; set; }
        public PressurePadDeviceType DeviceType { get { return Device.DeviceType; } }

        /// <summary>
        /// The device must not be null, because DeviceAddress and DeviceType read through it on
        /// every access.
        /// </summary>
        public PressurePadDeviceInfo(string deviceId, bool isDeviceAvailable, IPressurePadDevice device)
        {
            DeviceId = deviceId;
            IsDeviceAvailable = isDeviceAvailable;
            Device = device;
        }
    }
}
