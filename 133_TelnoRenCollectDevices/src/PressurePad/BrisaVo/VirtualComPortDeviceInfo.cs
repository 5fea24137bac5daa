/*
 * Extends DeviceInfo with a COM port name by copying the given device's fields and using its
 * ClassGuid as the only entry in the GUID list.
 */
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    public class VirtualComPortDeviceInfo : DeviceInfo
    {
        public readonly string ComPort;

        public VirtualComPortDeviceInfo(DeviceInfo device, string comPort)
            : base(device.FriendlyName, device.Description, device.Class, device.ClassGuid, device.DeviceInstanceId, new System.Collections.Generic.List<System.Guid>() { device.ClassGuid })
        {
            ComPort = comPort;
        }
    }
}
